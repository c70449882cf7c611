// Stand-in for wyDay TurboActivate (licence client): a licence server that always refuses. Nothing is ever activated, no key is valid, no verified trial starts.
using System;

namespace wyDay.TurboActivate
{
    [Flags]
    public enum TA_Flags : uint
    {
        TA_SYSTEM = 1,
        TA_USER = 2,
        TA_VERIFIED_TRIAL = 32
    }

    public enum IsGenuineResult
    {
        Genuine,
        GenuineFeaturesChanged,
        NotGenuine,
        NotGenuineInVM,
        InternetError
    }

    /// <summary>Thrown when a verified trial was already used on this machine.</summary>
    public class AlreadyVerifiedTrialException : TurboActivateException
    {
        public AlreadyVerifiedTrialException()
            : base("The verified trial has already been used on this computer.")
        { }
    }

    /// <summary>Thrown when the trial has expired (or cannot be started).</summary>
    public class TrialExpiredException : TurboActivateException
    {
        public TrialExpiredException()
            : base("The trial has expired.")
        { }
    }

    /// <summary>Thrown by every call that asks the licence server for something.</summary>
    public class LicenseServerRefusedException : TurboActivateException
    {
        public LicenseServerRefusedException(string what)
            : base("The licence server refused the request: " + what + ".")
        { }
    }

    public class TurboActivate
    {
        /// <summary>The version GUID and product details file name are not needed by a server that refuses everything.</summary>
        public TurboActivate(string vGUID, string pdetsFilename)
        {
        }

        public bool IsProductKeyValid() => false;

        /// <summary>No key is ever accepted, so none is saved.</summary>
        public bool CheckAndSavePKey(string productKey, TA_Flags flags) => false;

        public string GetFeatureValue(string featureName) => throw new NotActivatedException();

        public bool IsActivated() => false;

        public void Deactivate(bool eraseProductKey) => throw new NotActivatedException();

        public void Activate(string extraData) => throw new LicenseServerRefusedException("activation");

        public void ActivateFromFile(string filename) => throw new LicenseServerRefusedException("activation from file");

        public void DeactivationRequestToFile(string filename, bool eraseProductKey) => throw new NotActivatedException();

        public void ActivationRequestToFile(string filename, string extraData) => throw new LicenseServerRefusedException("activation request");

        public void ExtendTrial(string extensionCode, TA_Flags flags) => throw new LicenseServerRefusedException("trial extension");

        public IsGenuineResult IsGenuine(uint daysBetweenChecks, uint graceDaysOnInetErr, bool skipOffline, bool offlineShowInetErr) => IsGenuineResult.NotGenuine;

        public IsGenuineResult IsGenuine() => IsGenuineResult.NotGenuine;

        public string GetPKey() => throw new NotActivatedException();

        /// <summary>A verified trial needs the licence server, which refuses: the trial counts as expired.</summary>
        public void UseTrial(TA_Flags flags) => throw new TrialExpiredException();

        public uint TrialDaysRemaining(TA_Flags flags) => 0;
    }
}
