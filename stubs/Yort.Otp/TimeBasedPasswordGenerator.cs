// Stand-in for the Yort.Otp library (not served here): the members the app calls, handing the work on to Otp.NET.
using System;
using OtpNet;

namespace Yort.Otp
{
  /// <summary>RFC 6238 time-based passwords with the defaults: SHA1, a 30 second step, 6 digits.</summary>
  public class TimeBasedPasswordGenerator : IDisposable
  {
    private readonly bool _eraseSecrets;
    private readonly byte[] _secret;
    private bool _disposed;

    public TimeBasedPasswordGenerator(bool eraseSecrets, byte[] secret)
    {
      if (secret == null) throw new ArgumentNullException(nameof(secret));
      _eraseSecrets = eraseSecrets;
      _secret = (byte[])secret.Clone();
    }

    /// <summary>The moment to compute the password for; null means now.</summary>
    public DateTime? Timestamp { get; set; }

    public string GeneratedPassword
    {
      get
      {
        if (_disposed) throw new ObjectDisposedException(nameof(TimeBasedPasswordGenerator));
        // Otp.NET counts the steps from the DateTime's ticks, so the timestamp is passed as given.
        return new Totp(_secret).ComputeTotp(Timestamp ?? DateTime.UtcNow);
      }
    }

    public void Dispose()
    {
      if (_disposed) return;
      _disposed = true;
      if (_eraseSecrets) Array.Clear(_secret, 0, _secret.Length);
    }
  }
}
