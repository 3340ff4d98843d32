// Stores a contract and a commission rate through DataBaseHelper, reads them back and prints
// them. Needs the SQL Server named by SqlConnectionString in src/App.config (see README).
using System;
using GalraZo.CTPInterop;
using GalraZo.DataAccess;
using GalraZo.Definition.Interface;

/// <summary>
/// Writes one contract and one commission rate, then reads both kinds back and prints them.
/// </summary>
public static class Program
{
    public static void Main()
    {
        DataBaseHelper db = DataBaseHelper.GetInstance();

        // Fields left out keep their defaults: null strings, zero numbers and enum value 0.
        db.InsertContract(new CThostFtdcInstrumentField
        {
            InstrumentID = "cu2601", ExchangeID = "SHFE", InstrumentName = "copper 2601", ProductID = "cu",
            DeliveryYear = 2026, DeliveryMonth = 1, VolumeMultiple = 5, PriceTick = 10, IsTrading = true,
            CreateDate = "20250102", OpenDate = "20250116", ExpireDate = "20260115", StartDelivDate = "20260116",
            EndDelivDate = "20260122", UnderlyingInstrID = ""
        });
        // The same investor and broker pair that the second loop passes to QueryCommission.
        db.InsertCommission(new CThostFtdcInstrumentCommissionRateField
        {
            InvestorID = "inv1", BrokerID = "9999", InstrumentID = "cu2601",
            OpenRatioByMoney = 0.00005, CloseRatioByMoney = 0.00005, CloseTodayRatioByMoney = 0.0001
        });

        // Prints every contract that GetContract returns, not only the one inserted above.
        foreach (Contract contract in db.GetContract().Values)
            Console.WriteLine("contract {0} ({1}, {2}): multiple {3}, tick {4}, expires {5}", contract.InstrumentID,
                contract.InstrumentName, contract.ExchangeID, contract.VolumeMultiple, contract.PriceTick, contract.ExpireDate);
        // A ByMoney ratio is a fraction of the traded money: 0.00005 of 100000 is 5.
        foreach (CThostFtdcInstrumentCommissionRateField rate in db.QueryCommission("inv1", "9999"))
            Console.WriteLine("commission of {0} on {1}: open {2}, close {3}, close today {4} of the money", rate.InvestorID,
                rate.InstrumentID, rate.OpenRatioByMoney, rate.CloseRatioByMoney, rate.CloseTodayRatioByMoney);
    }
}
