using System;

namespace Prinotix.Manager
{
	public abstract partial class MainFormBase
	{
		/// <summary>Gives a component of the window's bars (a slider, a button) its resources back.</summary>
		protected void Dispose(IDisposable component) => component?.Dispose();
	}
}
