/*
 * Carries the outcome of T3 ICD compliance checks, either as an exception that may hold a
 * corrected value or as a result object with validity, values and message.
 */
namespace ReceivedKeyProcessorApp.Services
{
  public class T3IcdComplianceException : Exception
  {
    /// <summary>
    /// Set only by the constructor taking correctedValue; null otherwise.
    /// </summary>
    public string? CorrectedValue { get; }

    public T3IcdComplianceException(string message) : base(message) { }

    public T3IcdComplianceException(string message, Exception innerException)
      : base(message, innerException) { }

    public T3IcdComplianceException(string message, string correctedValue)
      : base(message) =>
      CorrectedValue = correctedValue;
  }

  public class T3IcdValidationResult
  {
    public bool IsValid { get; set; }

    public string OriginalValue { get; set; } = string.Empty;

    public string CorrectedValue { get; set; } = string.Empty;

    public string ErrorMessage { get; set; } = string.Empty;
  }
}
