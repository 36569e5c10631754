/*
 * Checks that looking up a config item by name returns its value when the name occurs once and
 * otherwise throws ConfigException. Its inner exception is ConfigItemNotFoundException for an
 * absent name and ConfigItemDuplicateException for a name added twice.
 */
using DRABETRO.AlriLia.ClassLibrary.Config;
using Xunit;

namespace AlriLia.Tests
{
    public class ConfigItemCollectionTests
    {
        [Fact]
        public void Get_FindsMissesAndRefusesDuplicate()
        {
            ConfigItemCollection items = new ConfigItemCollection();
            items.Add(new ConfigItem("ApiSmtpHost") { Value = "127.0.0.1" });
            items.Add(new ConfigItem("NtsId") { Value = "a" });
            // Adding a second item under the same name is accepted; the clash only shows up when
            // Get is called.
            items.Add(new ConfigItem("NtsId") { Value = "b" });

            Assert.Equal("127.0.0.1", items.Get("ApiSmtpHost").Value);

            ConfigException missing = Assert.Throws<ConfigException>(() => items.Get("NoSuchItem"));
            Assert.IsType<ConfigItemNotFoundException>(missing.InnerException);

            ConfigException duplicate = Assert.Throws<ConfigException>(() => items.Get("NtsId"));
            Assert.IsType<ConfigItemDuplicateException>(duplicate.InnerException);
        }
    }
}
