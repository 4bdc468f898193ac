/// <summary>
/// Field-only set of building values: a collection time, prices split into mantissa and order,
/// revenue and cost multipliers, and BuildingInfo.CoefM entries.
/// </summary>
public class BuildingInfoOverride
{
    public int DefaultCollectionTime;
    public ulong DefaultPriceMantissa;
    public uint DefaultPriceOrder;
    public ulong StartRpcMantissa;
    public uint StartRpcOrder;
    public float RevenueMult;
    public float CostMult;
    public ulong AutocollectPriceMantissa;
    public uint AutocollectPriceOrder;
    public BuildingInfo.CoefM[] CoefMs;
}
