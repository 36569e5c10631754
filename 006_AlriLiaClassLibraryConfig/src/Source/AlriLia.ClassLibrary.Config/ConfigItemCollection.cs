/*
 * Looks up a configuration item by name and requires exactly one match. Any failure inside the
 * lookup reaches the caller as a ConfigException that wraps the original exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRABETRO.AlriLia.ClassLibrary.Config
{
    /// <summary>
    /// 다이렉트빌 설정항목 컬렉션입니다.
    /// </summary>
    public class ConfigItemCollection
        : List<ConfigItem>
    {
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public ConfigItemCollection()
        {
        }

        public ConfigItem Get(string configItemName)
        {
            // This check sits outside the try, so a null or empty name surfaces as an unwrapped
            // ArgumentNullException.
            if (string.IsNullOrEmpty(configItemName))
                throw new System.ArgumentNullException("configItemName");

            ConfigItem result = null;

            try
            {
                // Names are compared with ==, so matching is exact and case-sensitive.
                IEnumerable<ConfigItem> matchConfigItems = this.Cast<ConfigItem>().Where(tmpConfigItem => tmpConfigItem.Name == configItemName);

                // Two or more matches, such as two items named "A", are reported as duplicates
                // before the not-found check runs.
                if (matchConfigItems.Count() >= 2)
                    throw new ConfigItemDuplicateException(configItemName);
                //end if

                if (matchConfigItems.Count() == 0)
                    throw new ConfigItemNotFoundException(configItemName);
                //end if

                result = matchConfigItems.First();
            }
            catch (ConfigItemDuplicateException ex)
            {
                // The duplicate and not-found catches must come before the ConfigException catch
                // because both types derive from it.
                throw new ConfigException("지정한 이름을 가진 설정항목을 가져오는 도중 동일한 이름을 가진 설정항목이 두 개 이상 존재하는 예외가 throw 되었습니다.", ex);
            }
            catch (ConfigItemNotFoundException ex)
            {
                throw new ConfigException("지정한 이름을 가진 설정항목을 가져오는 도중 해당 설정항목이 존재하지 않는 예외가 throw 되었습니다.", ex);
            }
            catch (ConfigException ex)
            {
                throw new ConfigException("지정한 이름을 가진 설정항목을 가져오는 도중 다이렉트빌 설정과 관련한 예외가 발생하는 예외가 throw 되었습니다.", ex);
            }
            catch (Exception ex)
            {
                throw new ConfigException("지정한 이름을 가진 설정항목을 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }//end try

            // This line is reached only when exactly one item matched.
            return result;
        }
    }//end class
}
