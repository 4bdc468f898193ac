/*
 * Abstract per-level source of a float coefficient and a FastBigNumber price, plus the level
 * count.
 */
using BigNumber;

public abstract class UpgradeInfoProvider
{
	public abstract float GetCoef(int level);

	public abstract FastBigNumber GetPrice(int level);

	public abstract int LevelsCount();
}
