/*
 * Describes a host that exposes a WPF window and accepts posted messages.
 */
using System.Windows;

public interface IMessageHost
{
	Window HostWindow { get; }

	/// <summary>
	/// Callers may omit data, which then defaults to null.
	/// </summary>
	void PostMessage(string message, object data = null);
}
