namespace GalraZo.CTPInterop
{
    // CTP's one-character codes, held as bytes: the database stores them as their integer
    // values ('0' is 48), and the readers cast them back through byte.

    public enum CTPDirectionType : byte
    {
    }

    public enum HedgeFlagType : byte
    {
    }

    public enum OffsetFlagType : byte
    {
        OF_CloseToday = (byte)'3',
        OF_CloseYesterday = (byte)'4'
    }

    public enum CTPOrderStatusType : byte
    {
        AllTraded = (byte)'0',
        Canceled = (byte)'5'
    }

    public enum CTPOrderType : byte
    {
        ORDT_Normal = (byte)'0'
    }

    public enum OrderPriceType : byte
    {
    }

    public enum TradeType : byte
    {
    }

    public enum ProductClassType : byte
    {
    }

    public enum InstLifePhaseType : byte
    {
    }

    public enum PositionType : byte
    {
    }

    public enum PositionDateType : byte
    {
    }

    public enum MaxMarginSideAlgorithmType : byte
    {
    }

    public enum OptionsTypeType : byte
    {
    }

    public enum CombinationTypeType : byte
    {
    }
}
