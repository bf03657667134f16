/*
 * Round-trips an integer setting through its XML form into a fresh item, and checks that an int
 * setting reports the integer UI type.
 */
using Lanteno.Utils.Interfaces.Enums;
using Lanteno.Utils.SettingsBase;
using Xunit;

namespace Rummage.Tests.Utils
{
    public class SettingsBaseTests
    {
        [Fact]
        public void SettingsSimpleKeepsASettingAndGivesItBack()
        {
            var setting = new SettingsSimpleBaseItem<int>(42) { Name = "Answer" };
            setting.SerializeSetting();

            var copy = new SettingsSimpleBaseItem<int> { SettingAsXML = setting.SettingAsXML };

            Assert.Equal(42, (int)copy.DeSerializeSetting());
            Assert.Equal(SettingItemUIType.Integer, setting.UiType);
        }
    }
}
