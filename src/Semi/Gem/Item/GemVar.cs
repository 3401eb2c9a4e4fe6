/*
 * Defines the shared base for GEM variables and a typed subclass that stores the value. GemVar
 * carries the ID, name and units, orders variables by ID, and turns the current value into a SECS
 * data item through GetValue. GemVar<TValue> supplies that value from Data. Its SetValue accepts
 * loosely typed input, parsing text into bool or enum values and converting other input through
 * Convert.ChangeType. Subclasses override IsSVID and IsDVID to mark the kind of variable.
 */
using System;
using System.Text;
using Semi.Secs.Items;
using log4net;

namespace Semi.Gem.Item
{
    /// <summary>
    /// A class describing variables such as state values, alarm identifiers and collection event data defined by the EI.
    /// </summary>
    public abstract class GemVar : IComparable, IGemVar
    {
        /// <summary>
        /// A unique identifier of this variable.
        /// </summary>
        public ItemBase<uint> ID { get; protected set; }
        /// <summary>
        /// A displayable text intended for the description of this variable.
        /// </summary>
        public ItemBase<string> Name { get; protected set; }
        /// <summary>
        /// A displayable text intended for the expression of the unit of this variable. Like a “m” or a “cm“ for the length, an “Hz“ for a frequency.
        /// </summary>
        public ItemBase<string> Units { get; protected set; }

        /// <summary>
        /// SVID or SECSVariableID
        /// </summary>
        public virtual bool IsSVID { get { return false; } }

        /// <summary>
        /// DVID or DataVariableID
        /// </summary>
        public virtual bool IsDVID { get { return false; } }
        public event Action<GemVar> BeforeSendingData;
        /// <summary>
        /// Raises BeforeSendingData so subscribers can refresh the value just before it is
        /// converted; the sending side has to call this itself.
        /// </summary>
        public virtual void OnBeforeSendingData()
        {
            if (BeforeSendingData != null)
            {
                BeforeSendingData(this);
            }
        }

        public GemVar()
        {
            ID = new ItemBase<uint>();
            Name = new ItemBase<string>();
            Units = new ItemBase<string>();
        }
        public GemVar(ushort id, string name)
            : this()
        {
            ID.Value = id;
            Name.Value = name;
        }
        public GemVar(ushort id, string name,string strKey)
            : this()
        {
            ID.Value = id;
            Name.Value = name;
        }

        /// <summary>
        /// Orders by ID, so sorted lists run in ascending ID; an object that is not a GemVar
        /// compares as equal.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            GemVar val = obj as GemVar;
            if (val != null)
            {
                uint xval = ID.Value;
                uint xval2 = val.ID.Value;
                if (xval == xval2)
                    return 0;
                return xval > xval2 ? 1 : -1;
            }
            return 0;
        }

        //SECS
        public virtual ItemBase<uint> GetID()
        {
            return ID;
        }

        public virtual ItemBase<string> GetName()
        {
            return Name;
        }

        /// <summary>
        /// Returns null here; GemVar&lt;TValue&gt; overrides it to return Data, which ConvertValue
        /// depends on.
        /// </summary>
        public virtual ItemBase GetValue()
        {
            return null;
        }

        public virtual bool SetValue(object obj)
        {
            return false;
        }

        /// <summary>
        /// Converts the value using its preferred SECS format and tags the item with the variable
        /// name. For example, a uint variable named Temp yields a UInt32 item named Temp.
        /// </summary>
        public virtual IDataItem ConvertValue()
        {
            IDataItem di = GetValue().Convert();
            di.ItemName = Name.Value;
            return di;
        }
    }

    public class GemVar<TValue> : GemVar
    {
        /// <summary>
        /// Virtual so a subclass can compute the value on every read, as ClockItem does with the
        /// current time.
        /// </summary>
        public virtual ItemBase<TValue> Data { get; protected set; }

        public GemVar() : base()
        {
            Data = new ItemBase<TValue>();
        }
        /// <summary>
        /// Replaces the empty Data created by the parameterless constructor with one holding value;
        /// id here is a uint, unlike the ushort base constructors.
        /// </summary>
        public GemVar(uint id, string name, TValue value) : this()
        {
            Data = new ItemBase<TValue>() { Value = value };
            ID.Value = id;
            Name.Value = name;
        }

        public override ItemBase GetValue()
        {
            return Data;
        }

        /// <summary>
        /// Returns true only when a value was stored. Null input, unrecognised text and failed
        /// conversions all return false, and exceptions are logged.
        /// </summary>
        public override bool SetValue(object obj)
        {
            try
            {
                if (obj == null) return false;

                // An input that is already a TValue is stored as is, with no parsing.
                if (obj is TValue)
                {
                    Data.Value = (TValue)obj;
                    return true;
                }
                // This branch tests the current Data.Value, so it applies when TValue is bool. It
                // accepts T/t/True/true and F/f/False/false, or else an integer where any value
                // above zero means true: "2" gives true and "-1" gives false. Other text such as
                // "TRUE" falls through and returns false.
                if (Data.Value is bool)
                {
                    string strBool = obj.ToString();
                    if (strBool != null && strBool.Length > 0)
                    {
                        if (strBool.Equals("T") || strBool.Equals("t") || strBool.Equals("True") || strBool.Equals("true"))
                        {
                            Data.Value = (TValue)(object)true;
                            return true;
                        }
                        else if (strBool.Equals("F") || strBool.Equals("f") || strBool.Equals("False") || strBool.Equals("false"))
                        {
                            Data.Value = (TValue)(object)false;
                            return true;
                        }
                        else
                        {
                            int val;
                            if (int.TryParse(strBool, out val))
                            {                                
                                Data.Value = (TValue)(object)((val > 0) ? true : false);
                                return true;
                            }
                        }
                    }
                }
                else if (Data.Value is Enum)
                {
                    // For enum types, an integer string is stored by its numeric value, so "3"
                    // selects the member whose value is 3. Other text is passed to
                    // Helper.EnumParse, and a parse failure is logged and returns false.
                    string strVal = obj.ToString();
                    int iVal;
                    if (int.TryParse(strVal, out iVal))
                    {
                        Data.Value = (TValue)(object)iVal;
                        return true;
                    }
                    try
                    {
                        Data.Value = Semi.Secs.Utils.Helper.EnumParse<TValue>(strVal);                        
                        return true;
                    }
                    catch (Exception ex)
                    {
                        log.Error("Format Error : " + ex.Message, ex);
                        return false;
                    }
                }
                else
                {
                    // All remaining types go through Convert.ChangeType, so "12" becomes 12 for an
                    // int variable. Input that cannot be converted throws and is caught below.
                    Data.Value = (TValue)Convert.ChangeType(obj, typeof(TValue));
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an invalid cast or a format exception, is logged and
                // reported as false.
                log.Error(ex.Message, ex);
            }
            return false;
        }

        static log4net.ILog log = log4net.LogManager.GetLogger(typeof(GemVar<TValue>));
    }
}
