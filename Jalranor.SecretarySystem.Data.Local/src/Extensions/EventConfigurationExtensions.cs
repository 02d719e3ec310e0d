/*
 * Turns an event's DecimalPrecision into a score format: 2 gives "{0:0.00}".
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity.Extensions
{
	public static class EventConfigurationExtensions
	{
		public static string GetScorePrecisionStringFormat(this EventConfiguration value)
		{
			return string.Format("{{0:0.{0}}}", new string('0', value.DecimalPrecision));
		}
	}
}
