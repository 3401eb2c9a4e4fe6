/*
 * Wraps a single value together with the SECS item format it should be sent as, and raises change
 * notifications when the value is replaced. The untyped ItemBase keeps the value as an object,
 * detects changes through ValueObject, and builds a data item in Convert from PreferredType.
 * ItemBase<T> picks PreferredType from T in its constructor, exposes a typed Value and adds a
 * typed ValueChanged event. RemoteCommandArgs carries a host remote command, its parameters and
 * the reply fields in one object.
 */
using System;
using System.Collections.Generic;
using Semi.Secs.Items;

namespace Semi.Gem.Item
{
    public abstract class ItemBase
    {
        /// <summary>
        /// Constructors write this field directly, so setting the initial value raises no change
        /// events.
        /// </summary>
        protected object _ValueObject;

        public string Name { get; set; }
        public eItemFormatCodes PreferredType { get; set; }
        public object ValueObject
        {
            get { return _ValueObject; }
            set
            {
                // This is a reference comparison, so a freshly boxed value type differs even when
                // it is equal. The equality check that actually suppresses events is object.Equals
                // in OnValueObjectChanged.
                if (_ValueObject != value)
                {
                    var prev = _ValueObject;
                    _ValueObject = value;
                    OnValueObjectChanged(prev, _ValueObject);
                }
            }
        }

        /// <summary>
        /// IConvertible values go through Convert.ChangeType, so a stored 5 read as string gives
        /// "5". Other values are cast directly and throw if the type does not match.
        /// </summary>
        public TVal ValueAs<TVal>()
        {
            if (_ValueObject is IConvertible)
            {
                return (TVal)System.Convert.ChangeType(_ValueObject, typeof(TVal));
            }
            return (TVal)_ValueObject;
        }

        public virtual void SetValue(object obj)
        {
            ValueObject = obj;
        }

        public event Action<ItemBase, object, object> ValueObjectChanged;

        protected virtual void OnValueObjectChanged(object prev, object next)
        {
            // An assignment that leaves the value equal raises nothing.
            if (object.Equals(prev, next)) return;

            if (ValueObjectChanged != null)
            {
                ValueObjectChanged(this, prev, next);
            }
        }

        /// <summary>
        /// Builds a SECS item of PreferredType from the stored value. The numeric cases use
        /// Convert.ToX, so an out-of-range value such as 300 for UInt8 throws OverflowException.
        /// </summary>
        public virtual IDataItem Convert()
        {
            IDataItem di = null;

            switch (PreferredType)
            {
                case eItemFormatCodes.Binary:
                    // A byte array is sent whole; any other value becomes a single byte, so 7
                    // gives one byte 0x07.
                    di = new DataItemBinary(_ValueObject as byte[] ?? new[] { System.Convert.ToByte(_ValueObject) });
                    break;
                case eItemFormatCodes.Boolean:
                    di = new DataItemBoolean(System.Convert.ToBoolean(_ValueObject));
                    break;
                case eItemFormatCodes.ASCII:
                case eItemFormatCodes.JIS8:
                case eItemFormatCodes.MultiChar:
                    // JIS8 and MultiChar are also sent as ASCII items. A char array is joined into
                    // a string, and other values go through Convert.ToString.
                    di = new DataItemASCII(ValueObject is char[] chars ? new string(chars) : System.Convert.ToString(ValueObject));
                    break;
                case eItemFormatCodes.Int8:
                    di = new DataItemInt8(System.Convert.ToSByte(_ValueObject));
                    break;
                case eItemFormatCodes.Int16:
                    di = new DataItemInt16(System.Convert.ToInt16(_ValueObject));
                    break;
                case eItemFormatCodes.Int32:
                    di = new DataItemInt32(System.Convert.ToInt32(_ValueObject));
                    break;
                case eItemFormatCodes.Int64:
                    di = new DataItemInt64(System.Convert.ToInt64(_ValueObject));
                    break;
                case eItemFormatCodes.UInt8:
                    di = new DataItemUInt8(System.Convert.ToByte(_ValueObject));
                    break;
                case eItemFormatCodes.UInt16:
                    di = new DataItemUInt16(System.Convert.ToUInt16(_ValueObject));
                    break;
                case eItemFormatCodes.UInt32:
                    di = new DataItemUInt32(System.Convert.ToUInt32(_ValueObject));
                    break;
                case eItemFormatCodes.UInt64:
                    di = new DataItemUInt64(System.Convert.ToUInt64(_ValueObject));
                    break;
                case eItemFormatCodes.Float:
                    di = new DataItemFloat32(System.Convert.ToSingle(_ValueObject));
                    break;
                case eItemFormatCodes.Double:
                    di = new DataItemFloat64(System.Convert.ToDouble(_ValueObject));
                    break;
                case eItemFormatCodes.List:
                    // A List is copied item by item into a new DataList and returned at once, so
                    // the assert below is not reached.
                    var dl = _ValueObject as DataList;
                    var ndl = new DataList();
                    for (int i = 0; i < dl.Count; i++)
                        ndl.AddItem(dl[i]);

                    return ndl;

                default:
                    // A format with no case here trips a Trace assertion and leaves di null.
                    System.Diagnostics.Trace.Assert(false, "Not Implemented.");
                    break;
            }

            // Trace.Assert reports rather than throws by default, so a null item can still be
            // returned to the caller.
            System.Diagnostics.Trace.Assert(di != null, string.Format("Convert[{0}] is failure.", Name));

            return di;
        }
    }

    /// <summary>
    /// Wrap the data to this item.
    /// So, IGem can convert it with the limitations by GEM
    /// </summary>
    public class ItemBase<T> : ItemBase
    {
        public T Value
        {
            // The getter casts the stored object, so it must already be a T. SetValue converts
            // first, but this setter stores value unchanged.
            get { return (T)ValueObject; }
            set { ValueObject = value; }
        }

        public event Action<ItemBase<T>, T, T> ValueChanged;

        /// <summary>
        /// Before notifying, IConvertible old and new values are converted to T so listeners
        /// receive typed values. For example, setting the ValueObject of an ItemBase&lt;uint&gt; to
        /// the int 3 reports 3u. ValueObjectChanged fires first, then ValueChanged.
        /// </summary>
        protected override void OnValueObjectChanged(object prev, object next)
        {
            if (object.Equals(prev, next)) return;

            if (prev is IConvertible) prev = System.Convert.ChangeType(prev, typeof(T));
            if (next is IConvertible) next = System.Convert.ChangeType(next, typeof(T));

            var prevT = (T)prev;
            var nextT = (T)next;

            base.OnValueObjectChanged(prev, next);

            if (ValueChanged != null)
            {
                ValueChanged(this, prevT, nextT);
            }
        }

        public ItemBase()
        {
            Type TheType = typeof(T);
            // Maps T to a SECS format, and enums are sent as UInt16. A type not listed here leaves
            // PreferredType unassigned, so it has to be set before Convert is used.
            if (TheType.IsEnum) PreferredType = eItemFormatCodes.UInt16;
            else if (TheType == typeof(Byte[])) PreferredType = eItemFormatCodes.Binary;
            else if (TheType == typeof(char)) PreferredType = eItemFormatCodes.ASCII;
            else if (TheType == typeof(char[])) PreferredType = eItemFormatCodes.ASCII;
            else if (TheType == typeof(String)) PreferredType = eItemFormatCodes.ASCII;
            else if (TheType == typeof(Boolean)) PreferredType = eItemFormatCodes.Boolean;
            else if (TheType == typeof(SByte)) PreferredType = eItemFormatCodes.Int8;
            else if (TheType == typeof(Int16)) PreferredType = eItemFormatCodes.Int16;
            else if (TheType == typeof(Int32)) PreferredType = eItemFormatCodes.Int32;
            else if (TheType == typeof(Int64)) PreferredType = eItemFormatCodes.Int64;
            else if (TheType == typeof(Byte)) PreferredType = eItemFormatCodes.UInt8;
            else if (TheType == typeof(UInt16)) PreferredType = eItemFormatCodes.UInt16;
            else if (TheType == typeof(UInt32)) PreferredType = eItemFormatCodes.UInt32;
            else if (TheType == typeof(UInt64)) PreferredType = eItemFormatCodes.UInt64;
            else if (TheType == typeof(float)) PreferredType = eItemFormatCodes.Float;
            else if (TheType == typeof(double)) PreferredType = eItemFormatCodes.Double;
            // Starts at default(T): 0 for numbers, false for bool, and null for reference types
            // such as string.
            _ValueObject = default(T);
        }

        public ItemBase(T value)
            : this()
        {
            // Assigned to the field directly, so constructing with a value raises no change
            // events.
            _ValueObject = value;
        }

        /// <summary>
        /// IConvertible input is converted to T first, so SetValue("12") on an ItemBase&lt;int&gt;
        /// stores 12. Input that is not IConvertible must already be a T, or the cast throws.
        /// </summary>
        public override void SetValue(object obj)
        {
            if (obj is IConvertible)
                obj = System.Convert.ChangeType(obj, typeof(T));

            var val = (T)obj;

            base.SetValue(val);
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", typeof(T).Name, ValueObject);
        }
    }

    public class RemoteCommandArgs
    {
        #region construction and destruction
        /// <summary>
        /// Param and ReturnParam start as empty lists, RCmd as empty text and DataID and Ack as
        /// zero; CPName and CEPAck are left null.
        /// </summary>
        public RemoteCommandArgs()
        {
            DataID = 0;
            RCmd = "";
            Param = new DataList();
            IsProcessed = false;
            Ack = 0;
            ReturnParam = new DataList();
        }
        #endregion

        #region Public properties
        public uint DataID { get; set; }
        public string RCmd { get; set; }
        public DataList Param { get; set; }
        public bool IsProcessed { get; set; }
        public byte Ack { get; set; }
        public DataList ReturnParam { get; set; }
        public string CPName { get; set; }
        public string CEPAck { get; set; }
        #endregion
    }
}
