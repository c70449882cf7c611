/*
 * Holds one hardness reading per bottom type, in a four-slot array indexed by the eBottomType
 * value.
 */
namespace LorroZo.Models.Sonar
{
	using System;
	using LorroZo.Core;

	public class HardnessValues : object, ICloneable
	{
		private float[] _hardnessValues;
		private static int NumBottomTypes = 4;

		public HardnessValues()
		{
			_hardnessValues = new float[NumBottomTypes];
		}

		public float GetBottomHardnessValue(eBottomType bt)
		{
			// Zero and negative readings, including unset slots, all read back as -1.
			if (_hardnessValues[(int)bt] <= 0f)
			{
				return -1f;
			}
			return _hardnessValues[(int)bt];
		}

		public void SetBottomHardnessValue(eBottomType bt, float p)
		{
			_hardnessValues[(int)bt] = p;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public HardnessValues Clone()
		{
			// Values are copied through the getter, so unset or non-positive slots become -1 in
			// the copy.
			HardnessValues copy = new HardnessValues();
			for (int bottomType = 0; bottomType < NumBottomTypes; bottomType++)
			{
				copy.SetBottomHardnessValue((eBottomType)bottomType, GetBottomHardnessValue((eBottomType)bottomType));
			}
			return copy;
		}
	}
}
