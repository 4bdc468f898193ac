/// <summary>
/// Abstract per-level source of a float coefficient and an int price, plus the level count.
/// </summary>
public abstract class TechcardsPriceProvider
{
	public abstract float GetCoef(int level);

	public abstract int GetPrice(int level);

	public abstract int LevelsCount();
}
