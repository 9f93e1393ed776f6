/*
 * Platform-neutral contract for microphone permission and one-shot speech recognition.
 */
using System.Globalization;

namespace TennisPadel;

public interface ISpeechToText
{
    Task<bool> RequestPermissions();
    Task<string> Listen(CultureInfo culture, IProgress<string> recognitionResult, CancellationToken cancellationToken);
}
