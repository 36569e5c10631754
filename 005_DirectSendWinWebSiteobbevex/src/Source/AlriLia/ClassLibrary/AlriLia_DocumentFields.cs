/*
 * Declares string constants that serve as key names for the fields, sender/recipient entries and
 * item rows used in document image generation. The three static classes hold no state and share
 * nothing. Each value is the member's own name in lowercase. Because these are const fields, the
 * compiler copies their values into any code that uses them, so changing a value takes effect in
 * other assemblies only after those assemblies are rebuilt.
 */
namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// 문서 이미지 생성에 쓰는 문서 정보 항목 이름
    /// </summary>
    public static class G_FLD_ALRILIA_INFO
    {
        /// <summary>
        /// Keys are matched as exact, case-sensitive strings, so a changed value no longer equals
        /// the same key written elsewhere as a literal.
        /// </summary>
        public const string addr = "addr";
        public const string ask_gubn = "ask_gubn";
        public const string bill_amt = "bill_amt";
        public const string bill_no = "bill_no";
        public const string cash_amt = "cash_amt";
        public const string check_amt = "check_amt";
        public const string credit_amt = "credit_amt";
        public const string doc_state = "doc_state";
        public const string dp_date = "dp_date";
        public const string firm_name = "firm_name";
        public const string issue_id = "issue_id";
        public const string jong_mng_no = "jong_mng_no";
        public const string jongmok = "jongmok";
        public const string modcause_gubn = "modcause_gubn";
        public const string owner_name = "owner_name";
        public const string price = "price";
        public const string proc_state = "proc_state";
        /// <summary>
        /// The seven provider_ keys mirror the seven unprefixed keys addr, firm_name, jong_mng_no,
        /// jongmok, owner_name, regist_no and upte, so a new party field needs both forms.
        /// </summary>
        public const string provider_addr = "provider_addr";
        public const string provider_firm_name = "provider_firm_name";
        public const string provider_jong_mng_no = "provider_jong_mng_no";
        public const string provider_jongmok = "provider_jongmok";
        public const string provider_owner_name = "provider_owner_name";
        public const string provider_regist_no = "provider_regist_no";
        public const string provider_upte = "provider_upte";
        public const string quantity = "quantity";
        public const string regist_no = "regist_no";
        public const string remark = "remark";
        public const string surtax_gubn = "surtax_gubn";
        public const string svc_amt = "svc_amt";
        public const string tax_amt = "tax_amt";
        public const string tot_amt = "tot_amt";
        public const string upte = "upte";
    }

    /// <summary>
    /// 문서 이미지 생성에 쓰는 발신/수신자 정보 항목 이름
    /// </summary>
    public static class DIC_SENDER_INFO
    {
        /// <summary>
        /// The send_ and recv_ groups each have name, tel and email, and their suffixes match one
        /// for one.
        /// </summary>
        public const string send_name = "send_name";
        public const string send_tel = "send_tel";
        public const string send_email = "send_email";
        public const string recv_name = "recv_name";
        public const string recv_tel = "recv_tel";
        public const string recv_email = "recv_email";
    }

    /// <summary>
    /// 문서 이미지 생성에 쓰는 품목 항목 이름
    /// </summary>
    public static class G_FLD_ALRILIA_ITEM
    {
        /// <summary>
        /// Month and day are separate keys, so each is supplied as its own value rather than as one
        /// date string.
        /// </summary>
        public const string month = "month";
        public const string day = "day";
        public const string detail = "detail";
        public const string rmk = "rmk";
    }
}
