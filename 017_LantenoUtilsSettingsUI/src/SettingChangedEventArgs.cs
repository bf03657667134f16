/*
 * Event data naming the setting whose value changed.
 */
using System;
using Lanteno.Utils.Interfaces.Settings;

namespace Lanteno.Utils.Settings.UI
{
    public class SettingChangedEventArgs : EventArgs
    {
        public ISettingBaseItem ChangedSetting {get;set;}
    }

    
}
