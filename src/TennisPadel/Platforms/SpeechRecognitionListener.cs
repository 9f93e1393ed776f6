/*
 * Android recognition callbacks for SpeechToTextImplementaion: a final result, a partial result or
 * an error is handed to the matching delegate; the other callbacks carry nothing it needs.
 */
using Android.OS;
using Android.Runtime;
using Android.Speech;

namespace TennisPadel.Platforms;

public class SpeechRecognitionListener : Java.Lang.Object, IRecognitionListener
{
    public Action<SpeechRecognizerError> Error { get; set; }
    public Action<string> PartialResults { get; set; }
    public Action<string> Results { get; set; }

    public void OnBeginningOfSpeech() { }
    public void OnBufferReceived(byte[] buffer) { }
    public void OnEndOfSpeech() { }
    public void OnEvent(int eventType, Bundle @params) { }
    public void OnReadyForSpeech(Bundle @params) { }
    public void OnRmsChanged(float rmsdB) { }

    public void OnError([GeneratedEnum] SpeechRecognizerError error) => Error?.Invoke(error);

    public void OnPartialResults(Bundle partialResults) => PartialResults?.Invoke(FirstMatch(partialResults));

    public void OnResults(Bundle results) => Results?.Invoke(FirstMatch(results));

    private static string FirstMatch(Bundle bundle) =>
        bundle?.GetStringArrayList(SpeechRecognizer.ResultsRecognition)?.FirstOrDefault() ?? "";
}
