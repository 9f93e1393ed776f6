/*
 * Shows one-time tip dialogs and maps interface text keys to Finnish strings. ShowFirstTimeHelp
 * reads a boolean flag from the app's default local storage and acts only while it is still true.
 * It clears the flag before showing the tip through the caller's alert delegate, so each tip
 * appears once. GetTranslation is a fixed lookup with a visible fallback for unknown keys.
 */
#if ANDROID
using Android.OS;
#endif

using static TennisPadelBL.ILocalStorage;

namespace TennisPadel;

public class UIHelper
{
    /// <summary>
    /// The alert delegate takes title, message and button text, in that order.
    /// </summary>
    public static async Task ShowFirstTimeHelp(
        TennisPadelBL.IAppInstance appInstance,
        BooleanSetting firstTimeVariable,
        Func<string, string, string, Task> alertDelegate)
    {
        if (await appInstance.LocalStorageDefault.GetBoolean(firstTimeVariable))
        {
            // The flag is cleared before the alert is awaited, so the tip is not shown again even
            // if the dialog never completes. A flag other than the two page flags is also cleared,
            // but no tip is shown for it.
            await appInstance.LocalStorageDefault.SetBoolean(firstTimeVariable, false);

            if (firstTimeVariable == BooleanSetting.MatchPageFirstTime)
            {
                await alertDelegate("Vinkki", "Pelaajat ovat ruudulla oletuksena pelin aloittajat vasemmalla. Voit vaihtaa tätä asetusta asetuksissa Asetukset -> Asetukset -> Otteluruudun järjestys. Pisteen lisäämiseen riittää napautus joko vasemmalle tai oikealle puolelle ruutua.", "Ok");
            }
            else if (firstTimeVariable == BooleanSetting.PlayersPageFirstTime)
            {
                await alertDelegate("Vinkki", "Pelin säännöt oletuksena ovat Golden point ei ole käytössä, Erät ja Tie-break on käytössä. Voi halutessasi muuttaa nämä ja muita asetuksia Asetukset -> Asetukset", "Ok");
            }
        }
    }


    /// <summary>
    /// Keys containing {0} return format strings that the caller fills in, for example with
    /// string.Format.
    /// </summary>
    public static string GetTranslation(string key)
    {
        switch (key)
        {
            case "TPMatchPage_UndoPerformed": return "Peruutus tilanteeseen";
            case "TP_And": return "ja";
            case "TPMatchModel_Against": return "vastaan";
            case "TPMatchModel_PlayerCountPostfix": return "pelaajaa";
            case "TPMatchPage_Game": return "Peli";
            case "TPMatchPage_Games": return "Pelit";
            case "TPMatchPage_Set": return "Erä";
            case "TPMatchPage_Sets": return "Erät";
            case "TPMatchPage_name0_Serves": return "{0} syöttää";
            case "TPMatchPage_SwitchSides": return "Puolenvaihto";
            case "TPMatchPage_OriginalSides": return "Alkuperäiset puolet";
            case "TPMatchPage_ReverseSides": return "Vastakkaiset puolet";
            case "TPMatchPage_FailedToSendToOtherDevices": return "Tilanteen lähettäminen muihin laitteisiin epäonnistui. Haluatko alustaa yhteyden uudelleen?";
            case "TP_ConnectionErrorMessage": return "Virhe yhteyden muodostuksessa, tarkasta että verkkoyhteys toimii ja yritä uudelleen";
            case "TP_JoinGameFailedErrorMessage": return "Liittyminen peliin ei onnistunut. Sinun täytyy joko liittyä peliin tai kutsua muita.";
            case "TP_StartGameFailedErrorMessage": return "Pelin aloittaminen ei onnistunut, varmista että internet yhteys toimii ja yritä uudelleen.";
            case "TP_DeleteGameFailedErrorMessage": return "Virhe poistossa, varmista että internet yhteys toimii ja yritä uudelleen.";
            case "TP_Error": return "Virhe";
            case "TP_Verification": return "Varmistus";
            case "TP_PairDevicesInviteQuestion": return "Yhdistetäänkö automaattisesti kun tältä laitteelta tulee kutsu?";
            case "TP_PairDevicesJoinQuestion": return "Lähetetäänkö automaattisesti jatkossa tälle laitteelle kutsu?";
            case "TP_RenameXPair": return "Nimeä pari {0} uudelleen";
            case "TP_SureToRemoveXMatches": return "Oletko varma että haluat poistaa {0} ottelua?";
            case "TP_Yes": return "Kyllä";
            case "TP_No": return "Ei";
            case "TP_Ok": return "Ok";
            case "TP_JoinGame": return "Liity peliin";
            case "TP_MatchEnded": return "Ottelu on päättynyt.";
            case "TP_SureToEndGame": return "Oletko varma, että haluat lopettaa pelin?";
            case "TP_Invitation_InvitationCode": return "Kutsukoodi";
        }
        // An unknown key returns a visible marker instead of null or an exception, for example
        // "TP_Foo" gives "!Translation not found TP_Foo".
        return "!Translation not found " + key;
    }
}
