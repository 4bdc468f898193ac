namespace BigNumber
{
	/// <summary>
	/// The integer operations that BigNumberMath and BigNumberEqualityComparer work with. ToString() is canonical.
	/// </summary>
	public interface IBigNumber
	{
		bool IsNegative { get; }
		bool IsZero { get; }
		bool IsOne { get; }

		// Changes this number in place.
		void Negate();

		IBigNumber IClone();
		IBigNumber IConstruct(string value);

		IBigNumber IAdd(IBigNumber other);
		IBigNumber IMul(IBigNumber other);
		// Integer division, truncated toward zero.
		IBigNumber IDiv(IBigNumber other);
		IBigNumber IMod(IBigNumber other);

		bool IEqual(IBigNumber other);
		bool ISmaller(IBigNumber other);
	}
}
