/// <summary>Something bought for crystals, with its price.</summary>
public interface IGetPrice
{
    uint GetPrice();
}
