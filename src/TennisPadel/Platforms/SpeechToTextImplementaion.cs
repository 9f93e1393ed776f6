/*
 * Runs one Android speech recognition session and returns its final text as a task. Listen builds
 * a listener whose callbacks complete a TaskCompletionSource. It then creates the recognizer,
 * starts it with an intent built for the requested culture, and awaits whichever comes first: the
 * result, an error or cancellation. RequestPermissions checks microphone permission and recogniser
 * availability, and is meant to run before Listen. The two fields hold the current session, and
 * each Listen call replaces them.
 */
using System.Globalization;
using Android.Content;
using Android.Speech;
using Java.Util;

namespace TennisPadel.Platforms;

public class SpeechToTextImplementaion : ISpeechToText
{
    public async Task<string> Listen(CultureInfo culture, IProgress<string> recognitionResult, CancellationToken cancellationToken)
    {
        // The TrySet calls make sure only the first of result, error or cancellation completes the
        // task, and later callbacks are ignored.
        var taskResult = new TaskCompletionSource<string>();
        listener = new SpeechRecognitionListener
        {
            Error = ex =>
            {
                taskResult.TrySetException(new Exception("Failure to speech engine - " + ex.ToString()));
            },
            PartialResults = sentence =>
            {
                // The progress sink may be null.
                recognitionResult?.Report(sentence);
            },
            Results = sentence =>
            {
                taskResult.TrySetResult(sentence);
            }
        };

        speechRecognizer = SpeechRecognizer.CreateSpeechRecognizer(Android.App.Application.Context);
        // The method throws here, before any listening starts, when no recognizer could be
        // created.
        if (speechRecognizer == null)
        {
            throw new ArgumentException("Speech recognizer is not available");
        }
        speechRecognizer.SetRecognitionListener(listener);
        speechRecognizer.StartListening(CreateSpeechIntent(culture));
        // If the token is already cancelled, the callback runs at once. Cancelling stops and
        // destroys the recognizer, and the awaited task then throws TaskCanceledException. The
        // registration is disposed when the method returns.
        await using var done = cancellationToken.Register(() =>
        {
            StopRecording();
            taskResult.TrySetCanceled();
        });

        try
        {
            return await taskResult.Task;
        }
        finally
        {
            StopRecording();
        }
    }

    private void StopRecording()
    {
        speechRecognizer?.StopListening();
        speechRecognizer?.Destroy();
        speechRecognizer = null;
    }

    private static Intent CreateSpeechIntent(CultureInfo culture)
    {
        var intent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
        intent.PutExtra(RecognizerIntent.ExtraLanguagePreference, Locale.Default.ToLanguageTag()); // Applicaton default
        // A culture name such as "fi-FI" becomes the matching BCP 47 locale.
        var locale = Locale.ForLanguageTag(culture.Name);
        intent.PutExtra(RecognizerIntent.ExtraLanguage, locale.ToLanguageTag()); // Language used by user when performing speech recognition
        intent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm); // "free_form" is a language model modelled after free-form speech, such as dictation.
        intent.PutExtra(RecognizerIntent.ExtraCallingPackage, Android.App.Application.Context.PackageName);
        intent.PutExtra(RecognizerIntent.ExtraPartialResults, false); // If true, the recognizer will return partial results, either partial/final results are returned via SpeechRecognizerListener
        return intent;
    }

    public async Task<bool> RequestPermissions()
    {
        var status = await Permissions.RequestAsync<Permissions.Microphone>();
        var available = SpeechRecognizer.IsRecognitionAvailable(Android.App.Application.Context);
        // Both conditions must hold, so a granted permission still returns false on a device
        // without recognition.
        return status == PermissionStatus.Granted && available;
    }

    private SpeechRecognitionListener listener;
    private SpeechRecognizer speechRecognizer;
}
