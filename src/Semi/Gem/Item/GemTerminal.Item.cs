/*
 * Contracts for GEM variables and equipment constants. A variable exposes its ID, name and value
 * as SECS items. A constant adds limits, a default, units, a save-to-file flag and checks on a
 * value's range and type. eCAACK lists acknowledge codes 0 to 6.
 */
using System;
using Semi.Secs.Items;

namespace Semi.Gem.Item
{
    public interface IGemVar
    {
        ItemBase<uint> GetID();

        ItemBase<string> GetName();

        ItemBase GetValue();

        IDataItem ConvertValue();

        bool SetValue(Object obj);

        void OnBeforeSendingData();
    }

    public interface IGemConstant : IComparable, IGemVar
    {
        ItemBase GetMax();

        ItemBase GetMin();

        ItemBase GetDefault();

        ItemBase<string> GetUnits();

        bool GetIsSaveFile();

        bool ValidateValueRange(IComparable val);

        bool ValidateValueType(IComparable val);

    }



    //===============================================================
    //[enum.eCAACK]
    public enum eCAACK
    {
        Acknowledge = 0,
        Invalid_command = 1,
        Can_not_perform_now = 2,
        Invalid_data_or_argument = 3,
        Request_will_be_performed_with_completion_signaled_later = 4,
        Rejected = 5,
        Command_performed_with_errors = 6,
    }

}
