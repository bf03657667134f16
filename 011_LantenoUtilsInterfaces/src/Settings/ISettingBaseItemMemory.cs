/*
 * Extends ISettingBaseItem with filling a database setting record from memory.
 */
namespace Lanteno.Utils.Interfaces.Settings
{
    public interface ISettingBaseItemMemory:ISettingBaseItem
    {
       void FillDBSettingFromMemorySetting(ref ISettingBaseItemDB baseItem);
    }
}
