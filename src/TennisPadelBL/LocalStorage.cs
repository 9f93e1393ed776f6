using System;
using System.Text.Json;
using System.Threading.Tasks;
using TennisPadel_ClientServerShared;

namespace TennisPadelBL
{
    public class LocalStorage : ILocalStorage
    {
        public const string SpecialVersion = "";

#if DEBUG
        public const string WEB_URL = "http://localhost:5080/Statistics/";
#else
        public const string WEB_URL = "https://stats.scoring.example/Statistics/";
#endif

#if DEBUG
        public const string API_URL = "http://localhost:5080/";
#else
        public const string API_URL = "https://api.scoring.example/";
#endif

#if DEBUG
        public const string SIGNALR_CONNECT_URL = "http://localhost:5080/TPConnectHub";
        public const string SIGNALR_MATCH_URL = "http://localhost:5080/TPMatchHub";
#else
        public const string SIGNALR_CONNECT_URL = "https://api.scoring.example/TPConnectHub";
        public const string SIGNALR_MATCH_URL = "https://api.scoring.example/TPMatchHub";
#endif

        public LocalStorage(Func<string, Task<string>> getValueAsync, Func<string, string, Task> setValueAsync,
            Func<string, Task> removeKey)
        {
            this.getValueAsync = getValueAsync;
            this.setValueAsync = setValueAsync;
            this.removeKey = removeKey;
        }

        readonly Func<string, Task<string>> getValueAsync;
        readonly Func<string, string, Task> setValueAsync;
        readonly Func<string, Task> removeKey;

        async Task<T> GetValue<T>(string settingName, T defaultValue, Func<string, T> convert)
        {
            string stringValue = await getValueAsync(settingName);
            if (string.IsNullOrEmpty(stringValue)) { return defaultValue; }
            try
            {
                return convert(stringValue);
            }
            catch
            {
                return defaultValue;    
            }
        }

        async Task<bool> GetBooleanPrivate(ILocalStorage.BooleanSetting setting, bool defaultValue)
        {
            return await GetValue(setting.ToString(), defaultValue, (stringValue) => Convert.ToBoolean(stringValue));
        }
        public async Task<bool> GetBoolean(ILocalStorage.BooleanSetting setting) 
        {
            switch (setting)
            {
                case ILocalStorage.BooleanSetting.Sets: return await GetBooleanPrivate(setting, true);
                case ILocalStorage.BooleanSetting.GoldenPoint: return await GetBooleanPrivate(setting, false);
                case ILocalStorage.BooleanSetting.Tiebreak: return await GetBooleanPrivate(setting, true);
                case ILocalStorage.BooleanSetting.SpeechInUse: return await GetBooleanPrivate(setting, true);
                case ILocalStorage.BooleanSetting.VibrateInUse: return await GetBooleanPrivate(setting, true);
                case ILocalStorage.BooleanSetting.SignalRActive: return await GetBooleanPrivate(setting, false);
                case ILocalStorage.BooleanSetting.KeepScreenOn: return await GetBooleanPrivate(setting, true);
                case ILocalStorage.BooleanSetting.PlayersPageFirstTime: return await GetBooleanPrivate(setting, true);
                case ILocalStorage.BooleanSetting.JoinGamePageFirstTime: return await GetBooleanPrivate(setting, true);
                case ILocalStorage.BooleanSetting.InvitationPageFirstTime: return await GetBooleanPrivate(setting, true);
                case ILocalStorage.BooleanSetting.MatchPageFirstTime: return await GetBooleanPrivate(setting, true);
                case ILocalStorage.BooleanSetting.PairDevicesPageFirstTime: return await GetBooleanPrivate(setting, true);
                case ILocalStorage.BooleanSetting.ShowTime: return await GetBooleanPrivate(setting, false);
                
                default: throw new ArgumentException("Not implemented " + setting.ToString());
            }
        }

        public async Task SetBoolean(ILocalStorage.BooleanSetting setting, bool value) 
        {
            string stringValue = Convert.ToString(value);
            await setValueAsync(setting.ToString(), stringValue);
        }

        async Task<double> GetDoublePrivate(ILocalStorage.DoubleSetting setting, double defaultValue)
        {
            return await GetValue<double>(setting.ToString(), defaultValue, (stringValue) => Convert.ToDouble(stringValue));
        }

        public async Task<double> GetDouble(ILocalStorage.DoubleSetting setting) 
        {
            switch (setting)
            {
                case ILocalStorage.DoubleSetting.NameZoom: return await GetDoublePrivate(setting, 32);
                case ILocalStorage.DoubleSetting.SetZoom: return await GetDoublePrivate(setting, 64);
                case ILocalStorage.DoubleSetting.GameZoom: return await GetDoublePrivate(setting, 64);
                case ILocalStorage.DoubleSetting.PointZoom: return await GetDoublePrivate(setting, 64);
                case ILocalStorage.DoubleSetting.InfoZoom: return await GetDoublePrivate(setting, 32);

                default: throw new ArgumentException("Not implemeneted " + setting.ToString());
            }
        }

        public async Task SetDouble(ILocalStorage.DoubleSetting setting, double value) 
        {
            await setValueAsync(setting.ToString(), Convert.ToString(value));
        }

        async Task<string> GetStringPrivate(ILocalStorage.StringSetting setting, string defaultValue)
        {
            return await GetValue<string>(setting.ToString(), defaultValue, (stringValue) => stringValue);
        }

        public async Task<string> GetString(ILocalStorage.StringSetting setting) { switch (setting)
            {
                case ILocalStorage.StringSetting.PlayerOnLeft: return await GetStringPrivate(setting, Constants.PLAYER1);
                case ILocalStorage.StringSetting.PartitionKey: return await GetStringPrivate(setting, "");
                case ILocalStorage.StringSetting.TennisOrPadel: return await GetStringPrivate(setting, Constants.TENNIS);
                case ILocalStorage.StringSetting.AppId: return await GetStringPrivate(setting, "");
                case ILocalStorage.StringSetting.LatestMatchId: return await GetStringPrivate(setting, "");
                case ILocalStorage.StringSetting.LatestPartitionId: return await GetStringPrivate(setting, "");
                case ILocalStorage.StringSetting.SideChange: return await GetStringPrivate(setting, "");

                default: throw new ArgumentException("Not implemented" + setting.ToString());
            }
        }

        public async Task SetString(ILocalStorage.StringSetting setting, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                await removeKey(setting.ToString()); 
            }
            else
            {
                await setValueAsync(setting.ToString(), value);

            }
        }

        public async Task SetObject<T>(ILocalStorage.ObjectSetting setting, T value) where T : class
        {
            if (value == null)
            {
                await removeKey(setting.ToString());
            }
            else
            {
                await setValueAsync(setting.ToString(), JsonSerializer.Serialize(value));
            }
        }

        public async Task<T> GetObject<T>(ILocalStorage.ObjectSetting setting, T defaultValue) where T : class
        {
            return await GetValue(setting.ToString(), defaultValue, 
                (stringValue) => { var x = JsonSerializer.Deserialize<T>(stringValue); if (x == null) { x = defaultValue; } return x; });
        }
    }
}
