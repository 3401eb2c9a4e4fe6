using System;
using Semi.Secs.Items;
using log4net;
using Semi.Gem.Dictionary;

namespace Semi.Gem.Item
{
    /// <summary>
    /// Equipment constant: a GemSVar whose IsSVID reports false, with min, max, default and units.
    /// IsSaveFile starts false, but the constructor always overwrites it and defaults it to true.
    /// </summary>
    public class GemConstant<TValue> : GemSVar<TValue>, IGemConstant where TValue : IComparable
    {
        public bool IsSaveFile = false;

        /// <summary>
        /// SVID or SECSVariableID
        /// </summary>
        public override bool IsSVID
        {
            get { return false; }
        }
        /// <summary>
        /// Max Possible Returned Value From IGem.EquipmentConstant
        /// </summary>
        public ItemBase<TValue> Max { get; protected set; }
        /// <summary>
        /// Min Possible Returned Value From IGem.EquipmentConstant
        /// </summary>
        public ItemBase<TValue> Min { get; protected set; }
        /// <summary>
        /// Default Value of Variable. If this value is empty, the user program should not change the value of this variable. This value should be set by customer.
        /// </summary>
        public ItemBase<TValue> Default { get; protected set; }

        /* Fields defined by SECSII S2F30 can define eaches definition
         *      Name                Format  R/M Meaning
         *      Constant ID         Any     O   Identifies an ECID
         *      Min Possible Value  Any     O   Minimum possible E30:S2F29 for ECID
         *      Max Possible Value  Any     O   Maximum possible E30:S2F29 for ECID
         *      Default Value       Any     O   Default Value of Variable. This value should be set by customer
         *      Constant Name       A       O   Displayable context for an ECID
         *      Units               A       O   Units for the value of ECID
        */

        public GemConstant(uint id, string name, TValue value, TValue min, TValue max, TValue def_val, string unit, bool isSaveFile = true)
            : base(id, name, value)
        {
            Max = new ItemBase<TValue>(max);
            Min = new ItemBase<TValue>(min);
            Default = new ItemBase<TValue>(def_val);
            Units.Value = unit;
            IsSaveFile = isSaveFile;
        }

        public ItemBase GetMax()
        {
            return Max;
        }

        public ItemBase GetMin()
        {
            return Min;
        }

        public ItemBase GetDefault()
        {
            return Default;
        }

        public ItemBase<string> GetUnits()
        {
            return Units;
        }

        public bool GetIsSaveFile()
        {
            return IsSaveFile;
        }

        public virtual bool ValidateValueRange(IComparable val)
        {
            if (val == null) return false;

            // Convertible input is first changed to TValue so that, for example, an int can be
            // checked against a double range. A failed conversion throws instead of returning
            // false.
            if (val is IConvertible)
                val = (IComparable)Convert.ChangeType(val, typeof(TValue));

            // A value that is not IConvertible must already be a TValue, or this cast throws.
            TValue val2 = (TValue)val;
            if (val2 == null) return false;
            if (Min != null && Min.Value != null)
            {
                // A bound whose text is empty counts as absent, so it does not limit the range.
                if (Min.Value.ToString() != "")
                    if (val.CompareTo(Min.Value) < 0)
                        return false;
            }
            if (Max != null && Max.Value != null)
            {
                if (Max.Value.ToString() != "")
                    if (val.CompareTo(Max.Value) > 0)
                        return false;
            }

            return true;
        }

        public virtual bool ValidateValueType(IComparable val)
        {
            // Requires an exact type match, so an int is rejected for a double constant even
            // though ValidateValueRange would accept it. val must not be null.
            return val.GetType().Equals(typeof(TValue));
        }

        static log4net.ILog log = log4net.LogManager.GetLogger(typeof(GemConstant<TValue>));

        /// <summary>
        /// Orders by ID, ascending. Anything that is not an IGemConstant, including null, compares
        /// as equal.
        /// </summary>
        public override int CompareTo(object other_obj)
        {
            var other = other_obj as IGemConstant;
            if (other != null)
            {
                uint val1 = other.GetID().Value;
                uint val2 = ID.Value;
                if (val1 == val2) return 0;
                else return val2 > val1 ? 1 : -1;
            }

            return 0;
        }

    }
}
