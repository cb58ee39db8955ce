using System;

namespace PellaLor.Common
{
	/// <summary>
	/// Adds no members to IDisposable, so it marks a type only.
	/// </summary>
	public interface IExDisposable : IDisposable
	{
	}
}
