using System;

namespace DRABETRO.AlriLia.ClassLibrary.Config
{
    /// <summary>
    /// 다이렉트빌 설정항목입니다.
    /// </summary>
    public class ConfigItem
    {
        /// <summary>
        /// 지정한 이름으로 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="name">설정항목 이름입니다.</param>
        public ConfigItem(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// 설정항목 이름을 가져옵니다.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 표시순서를 가져오거나 설정합니다.
        /// </summary>
        public int DisplaySequence { get; set; }

        /// <summary>
        /// 표시이름을 가져오거나 설정합니다.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 설명을 가져오거나 설정합니다.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 값을 가져오거나 설정합니다.
        /// </summary>
        public string Value { get; set; }
    }//end class
}
