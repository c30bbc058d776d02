/*
 * Exposes a single read-only path string for live settings.
 */
namespace Lorlerix.API.Tools
{
	public interface ILiveSettingsLocation
	{
		string LiveSettingsPath { get; }
	}
}
