/*
 * Loads all settings from the resolved settings service and exposes them as three lists by level,
 * filtered by a case-insensitive name search. Value changes of each setting are forwarded as
 * SettingsChanged, and a command saves every setting through the service. The static container
 * must be set before construction.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Lanteno.Utils.Interfaces.Settings;
using Unity;
using GalaSoft.MvvmLight.Command;

namespace Lanteno.Utils.Settings.UI
{
    public class SettingViewModel : BaseViewModel
    {
        public static IUnityContainer _container;
        public static ISettingsService SettingService;
        private String _searchText;

        private RelayCommand _saveSetting;


        public SettingViewModel()
        {
            SettingService = _container.Resolve<ISettingsService>();
                        
            Settings = new ObservableCollection<ISettingBaseItem>();
            Settings = SettingService.GetAllSettings().Cast<ISettingBaseItem>().ToObservableCollection<ISettingBaseItem>();
            SubscribeToPropertyChange();
        }

        private ObservableCollection<ISettingBaseItem> _settings;
        /// <summary>
        /// Full list loaded once at construction; the three public lists are drawn from it.
        /// </summary>
        private ObservableCollection<ISettingBaseItem> Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }


        public ObservableCollection<ISettingBaseItem> UserSettings
        {
            get
            {
                // Evaluated on each read, so the result follows the current SearchText; null or
                // empty text keeps every user-level item, otherwise "port" matches a name like
                // "ServerPort".
                var result = Settings.Where(s => s.SettingLevel == SettingLevel.User && ( string.IsNullOrEmpty(SearchText) || s.Name.ToLower().Contains(SearchText.ToLower())));
                return result.ToObservableCollection<ISettingBaseItem>();
            }
        }

        public ObservableCollection<ISettingBaseItem> WorkstationSettings
        {
            get
            {
                var result = Settings.Where(s => s.SettingLevel == SettingLevel.Workstation && (string.IsNullOrEmpty(SearchText) || s.Name.ToLower().Contains(SearchText.ToLower())));
                return result.ToObservableCollection<ISettingBaseItem>();
            }
        }

        public ObservableCollection<ISettingBaseItem> GlobalSettings
        {
            get
            {
                var result = Settings.Where(s => s.SettingLevel == SettingLevel.Global && (string.IsNullOrEmpty(SearchText) || s.Name.ToLower().Contains(SearchText.ToLower())));
                return result.ToObservableCollection<ISettingBaseItem>();
            }
        }

        /// <summary>
        /// The setter notifies all three level lists so bound views re-read them and apply the new
        /// filter.
        /// </summary>
        public String SearchText
        {
            get { return this._searchText; }
            set
            {
                
                this._searchText = value;
                this.OnPropertyChanges("UserSettings");
                this.OnPropertyChanges("WorkstationSettings");
                this.OnPropertyChanges("GlobalSettings");
            }

        }

        public event EventHandler<SettingChangedEventArgs> SettingsChanged;

        /// <summary>
        /// Only items loaded at construction and implementing INotifyPropertyChanged are hooked;
        /// others never raise SettingsChanged.
        /// </summary>
        void SubscribeToPropertyChange()
        {
            foreach (var settingItem in Settings)
            {
                if (settingItem is INotifyPropertyChanged)
                    (settingItem as INotifyPropertyChanged).PropertyChanged+= new PropertyChangedEventHandler(settingItem_PropertyChanged);
            }
        }

        void settingItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to other properties of a setting are ignored.
            if (e.PropertyName == "SettingValueAsObject")
            {
                if (this.SettingsChanged != null)
                {
                    // Sender is cast with as, so a sender that is not ISettingBaseItem gives a
                    // null ChangedSetting.
                    SettingsChanged(this, new SettingChangedEventArgs() { ChangedSetting = sender as ISettingBaseItem  });
                }
            }
        }

        #region Command
        public RelayCommand SaveSetting
        {
            get
            {
                // Built on first read and reused; its can-execute always returns true.
                return _saveSetting ?? (_saveSetting = new RelayCommand(OnSave, () => true));
            }
        }

        private void OnSave()
        {
            // Saves every setting, not only those changed, and raises no SettingsChanged.
            SettingService.SaveAllSettings();
        }
        #endregion
    }
}
