/*
 * Reports whether a set of floats changed by more than 1e-5 since the last change, keeping Cache
 * as a slot for the caller's derived value.
 */
using System;

public class ChangeChecker<T>
{
	private float[] _values;

	public T Cache { get; set; }

	/// <summary>
	/// The first call always returns true and stores the values; later calls must pass the same
	/// count or an ArgumentException is thrown.
	/// </summary>
	public bool Check(params float[] values)
	{
		if (_values == null)
		{
			_values = values;
			return true;
		}

		if (values == null || values.Length != _values.Length)
			throw new ArgumentException("Не верный параметр", "values");

		for (int i = 0; i < _values.Length; i++)
		{
			if (Math.Abs(_values[i] - values[i]) > 1e-05f)
			{
				_values = values;
				return true;
			}
		}

		return false;
	}
}
