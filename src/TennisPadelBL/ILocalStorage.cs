/*
 * Contract for an asynchronous settings store whose keys are fixed by four nested enums, one for
 * each kind of value: booleans, doubles, strings and whole objects. Each kind has its own getter
 * and setter, so a setting is read and written only with the type its enum implies.
 */
namespace TennisPadelBL
{
    public interface ILocalStorage
    {
        enum BooleanSetting
        {
            Sets,
            GoldenPoint,
            Tiebreak,
            SpeechInUse,
            VibrateInUse,
            SignalRActive,
            KeepScreenOn,
            PlayersPageFirstTime,
            JoinGamePageFirstTime,
            InvitationPageFirstTime,
            MatchPageFirstTime,
            PairDevicesPageFirstTime,
            ShowTime,
        }

        enum DoubleSetting
        {
            NameZoom,
            SetZoom,
            GameZoom,
            PointZoom,
            InfoZoom
        }

        enum StringSetting
        {
            AppId,
            PlayerOnLeft,
            PartitionKey,
            TennisOrPadel,
            SideChange,
            LatestMatchId,
            LatestPartitionId,
        }

        enum ObjectSetting
        {
            Players,
        }

        Task<bool> GetBoolean(BooleanSetting setting); 
        Task<double> GetDouble(DoubleSetting doubleSetting); 
        Task<string> GetString(StringSetting stringSetting); 
        /// <summary>
        /// This is the only getter that takes a default value argument. The class constraint limits
        /// T to reference types.
        /// </summary>
        Task<T> GetObject<T>(ObjectSetting setting, T defaultValue) where T : class; 
        Task SetBoolean(BooleanSetting setting, bool value); 
        Task SetDouble(DoubleSetting doubleSetting, double value);  
        Task SetString(StringSetting stringSetting, string value); 
        Task SetObject<T>(ObjectSetting setting, T value) where T : class; 
    }
}
