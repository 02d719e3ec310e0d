/*
 * Lists the kinds of report parameter, from Hidden through input controls.
 */
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
	using System;

	public enum ReportParameterType
	{
		Hidden,
		Text,
		Integer,
		Date,
		Boolean,
		ComboBox,
		Radio,
		CheckBox,
		SelectAll,
		StandingsReport,
	}
}
