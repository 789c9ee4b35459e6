using System;

namespace ElneFen
{
	/// <summary>
	/// Objects that report their failures through the last exception instead of throwing.
	/// </summary>
	public interface IExceptionable
	{
		Exception LastException
		{
			get;
		}
	}
}
