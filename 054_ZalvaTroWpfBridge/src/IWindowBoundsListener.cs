namespace ZalvaTro.WpfBridge {

	/// <summary>
	/// Implemented by a player main window that wants to hear of its own activation, moves,
	/// resizes and system-menu state changes; MainWindowHelper reports them from the window's
	/// messages.
	/// </summary>
	public interface IWindowBoundsListener {

		void RaiseWindowActivated ( );

		void RaiseWindowSizeChanged ( );

		void RaiseWindowLocationChanged ( );

		void RaiseWindowMinimized ( );

		void RaiseWindowRestored ( );

		void RaiseWindowMaximized ( );

	} // end interface

} // end namespace
