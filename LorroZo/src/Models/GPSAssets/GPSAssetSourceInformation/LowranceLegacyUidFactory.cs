using System;

namespace LorroZo.Models.GPSAssets.GPSAssetSourceInformation
{
    /// <summary>
    /// Hands out new legacy uids for this unit, taking each sequence number from the generator.
    /// </summary>
    public class LowranceLegacyUidFactory
    {
        private readonly uint _unitNumber;
        private readonly Func<long> _sequenceNumberGenerator;

        public LowranceLegacyUidFactory(uint unitNumber, Func<long> sequenceNumberGenerator)
        {
            _unitNumber = unitNumber;
            _sequenceNumberGenerator = sequenceNumberGenerator;
        }

        public LowranceLegacyUid NewUid()
        {
            return new LowranceLegacyUid(_unitNumber, _sequenceNumberGenerator());
        }
    }
}
