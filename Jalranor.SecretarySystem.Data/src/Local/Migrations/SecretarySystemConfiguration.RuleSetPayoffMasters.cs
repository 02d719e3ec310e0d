/*
 * Seeds the payoff parameter table for one rodeo type, using the Entity Framework migrations
 * extension AddOrUpdate. The method looks up the requested rodeo type and does nothing if that row
 * is absent. Otherwise it runs ten independent blocks, one per event id. Each block upserts twenty
 * rows, giving 200 rows per rodeo type. A block is keyed on rodeo type, event, go count and finals
 * flag, and the skip flag can bypass it. No block depends on another, so their order does not
 * matter. The method only stages the changes on the context; it never calls SaveChanges itself.
 */
using System.Data.Entity.Migrations;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Jalranor.SecretarySystem.Data.Local.Migrations
{
	public partial class SecretarySystemConfiguration
	{
		/// <summary>
		/// Takes the context to stage rows on, the rodeo type to seed, and a flag. When the flag is
		/// false, every block upserts, so stored divider and multiplier values are reset to the
		/// literals below on every run. When it is true, an event that already has any row for this
		/// rodeo type is left untouched. The flag is tested per event, so one call can add rows for
		/// some events and skip others. Every block writes GoCount 1 to 10 twice, once with Finals
		/// false and once with Finals true.
		/// </summary>
		void SeedRuleSetPayoffMasters(SecretarySystemUnitOfWork context, RodeoTypeIds rodeoTypeNum, bool skipPopulationIfRecords)
		{
			// The query goes against the RodeoTypes set with FirstOrDefault, so an unknown rodeo
			// type id yields null rather than an exception. A null result drops the whole method
			// through without writing anything. Seeding payoffs for a rodeo type therefore needs
			// its RodeoType row to be stored first; that is, saved before this method runs.
			RodeoType rodeoType = context.RodeoTypes.Where(x => x.RodeoTypeId == rodeoTypeNum).FirstOrDefault();

			// All ten event blocks sit inside this condition. A caller that passes a rodeo type id
			// with no matching RodeoType row gets a silent no-op. There is no error and no partial
			// data, and no payoff rows are staged for any event. For example, if RodeoTypes holds
			// only two ids and a third is passed in, the method returns at once and the table is
			// left as it was.
			if (rodeoType != null
				&& rodeoType.RodeoTypeId == rodeoTypeNum )
			{
				// This single local supplies both the filter value for every Any check and the
				// RodeoTypeId written into every seeded row. All 200 rows of one call therefore
				// belong to the same rodeo type, and each existence check looks only at that rodeo
				// type's rows.
				RodeoTypeIds rodeoTypeId = rodeoType.RodeoTypeId;
			
				// When the flag is true, Any asks the stored table whether this rodeo type already
				// has any row for this event. A single stored row is enough to skip the whole
				// block. For example, if only GoCount 1 with Finals false exists, the other
				// nineteen rows are never added. When the flag is false, the && short-circuits, no
				// query runs, and AddOrUpdate always executes. Each seed row is matched on the
				// four listed fields; a match has its divider and multiplier replaced, and a row
				// with no match is added. Every block's rows follow one pattern: for GoCount 5 to
				// 10, the divider is GoCount plus 3 and the multiplier is 1.0.
				if (!(skipPopulationIfRecords && context.RodeoTypePayoffMasters.Any(x => x.RodeoTypeId == rodeoTypeId
				&& x.EventId == EventIds.Abr)))
					context.RodeoTypePayoffMasters.AddOrUpdate(
						c => new { c.RodeoTypeId, c.EventId, c.GoCount, c.Finals },
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 1,
							Finals = false,
							PayoffDivider = 1.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 2,
							Finals = false,
							PayoffDivider = 3.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 3,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 4,
							Finals = false,
							PayoffDivider = 6.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 5,
							Finals = false,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 6,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 7,
							Finals = false,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 8,
							Finals = false,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 9,
							Finals = false,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 10,
							Finals = false,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 1,
							Finals = true,
							PayoffDivider = 2.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 2,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 3,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 4,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 5,
							Finals = true,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 6,
							Finals = true,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 7,
							Finals = true,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 8,
							Finals = true,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 9,
							Finals = true,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Abr,
							GoCount = 10,
							Finals = true,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						}
					);

				// This block's twenty values are identical to the Abr block above. Non-finals rows
				// run 1/1, 3/1, 9/2 and 6/1 as divider/multiplier for GoCount 1 to 4. Finals rows
				// run 2/1, 7/2, 5/1 and 7/1 for GoCount 1 to 4. Nothing shares these literals
				// between blocks, so a change to one event's table must be repeated in each block
				// that should stay equal. The Any check reads stored rows only. The Abr rows
				// staged just above are unsaved, but they never affect this check because they
				// carry a different event id.
				if (!(skipPopulationIfRecords && context.RodeoTypePayoffMasters.Any(x => x.RodeoTypeId == rodeoTypeId
				&& x.EventId == EventIds.CalvesSync)))
					context.RodeoTypePayoffMasters.AddOrUpdate(
						c => new { c.RodeoTypeId, c.EventId, c.GoCount, c.Finals },
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 1,
							Finals = false,
							PayoffDivider = 1.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 2,
							Finals = false,
							PayoffDivider = 3.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 3,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 4,
							Finals = false,
							PayoffDivider = 6.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 5,
							Finals = false,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 6,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 7,
							Finals = false,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 8,
							Finals = false,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 9,
							Finals = false,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 10,
							Finals = false,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 1,
							Finals = true,
							PayoffDivider = 2.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 2,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 3,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 4,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 5,
							Finals = true,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 6,
							Finals = true,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 7,
							Finals = true,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 8,
							Finals = true,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 9,
							Finals = true,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.CalvesSync,
							GoCount = 10,
							Finals = true,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						}
					);

				// This block uses the same table as the Abr and CalvesSync blocks. For example,
				// the row keyed GoCount 3 with Finals false gets divider 9.0 and multiplier 2.0.
				// The row keyed GoCount 3 with Finals true is a separate key, so it gets its own
				// values, 5.0 and 1.0. Because Finals is part of the match key, rows with and
				// without finals never overwrite each other during the upsert.
				if (!(skipPopulationIfRecords && context.RodeoTypePayoffMasters.Any(x => x.RodeoTypeId == rodeoTypeId
				&& x.EventId == EventIds.LB)))
					context.RodeoTypePayoffMasters.AddOrUpdate(
						c => new { c.RodeoTypeId, c.EventId, c.GoCount, c.Finals },
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 1,
							Finals = false,
							PayoffDivider = 1.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 2,
							Finals = false,
							PayoffDivider = 3.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 3,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 4,
							Finals = false,
							PayoffDivider = 6.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 5,
							Finals = false,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 6,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 7,
							Finals = false,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 8,
							Finals = false,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 9,
							Finals = false,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 10,
							Finals = false,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 1,
							Finals = true,
							PayoffDivider = 2.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 2,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 3,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 4,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 5,
							Finals = true,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 6,
							Finals = true,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 7,
							Finals = true,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 8,
							Finals = true,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 9,
							Finals = true,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.LB,
							GoCount = 10,
							Finals = true,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						}
					);

				// This is the first block using the second table, which differs from the Abr,
				// CalvesSync and LB blocks in exactly two rows. Non-finals GoCount 2 gets 7.0/2.0
				// instead of 3.0/1.0. Finals GoCount 1 gets 5.0/2.0 instead of 2.0/1.0. All other
				// eighteen rows match the first table. Suppose the flag is false and a stored row
				// for GoCount 2 without finals holds divider 4.0. This upsert sets that divider
				// back to 7.0 and the multiplier back to 2.0.
				if (!(skipPopulationIfRecords && context.RodeoTypePayoffMasters.Any(x => x.RodeoTypeId == rodeoTypeId
				&& x.EventId == EventIds.TR)))
					context.RodeoTypePayoffMasters.AddOrUpdate(
						c => new { c.RodeoTypeId, c.EventId, c.GoCount, c.Finals },
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 1,
							Finals = false,
							PayoffDivider = 1.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 2,
							Finals = false,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 3,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 4,
							Finals = false,
							PayoffDivider = 6.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 5,
							Finals = false,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 6,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 7,
							Finals = false,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 8,
							Finals = false,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 9,
							Finals = false,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 10,
							Finals = false,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 1,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 2,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 3,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 4,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 5,
							Finals = true,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 6,
							Finals = true,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 7,
							Finals = true,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 8,
							Finals = true,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 9,
							Finals = true,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TR,
							GoCount = 10,
							Finals = true,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						}
					);

				// This block returns to the first table, the same values as the Abr, CalvesSync
				// and LB blocks. Non-finals GoCount 2 is 3.0/1.0, and finals GoCount 1 is 2.0/1.0.
				// In this file, the first table is used by four event ids: Abr, CalvesSync, LB and
				// this one. The other six use the second table.
				if (!(skipPopulationIfRecords && context.RodeoTypePayoffMasters.Any(x => x.RodeoTypeId == rodeoTypeId
				&& x.EventId == EventIds.TD)))
					context.RodeoTypePayoffMasters.AddOrUpdate(
						c => new { c.RodeoTypeId, c.EventId, c.GoCount, c.Finals },
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 1,
							Finals = false,
							PayoffDivider = 1.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 2,
							Finals = false,
							PayoffDivider = 3.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 3,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 4,
							Finals = false,
							PayoffDivider = 6.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 5,
							Finals = false,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 6,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 7,
							Finals = false,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 8,
							Finals = false,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 9,
							Finals = false,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 10,
							Finals = false,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 1,
							Finals = true,
							PayoffDivider = 2.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 2,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 3,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 4,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 5,
							Finals = true,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 6,
							Finals = true,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 7,
							Finals = true,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 8,
							Finals = true,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 9,
							Finals = true,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TD,
							GoCount = 10,
							Finals = true,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						}
					);

				// This block uses the second table, the same as TR. Its non-finals and finals rows
				// differ only up to GoCount 3, then repeat 7/1 at GoCount 4 for finals versus 6/1
				// for non-finals. From GoCount 5 to 10, both sets are 8.0 to 13.0 with multiplier
				// 1.0. With the flag true and no stored rows for this event, all twenty rows are
				// added once the caller saves. A second run with the flag still true then skips
				// the block, because Any now finds those rows.
				if (!(skipPopulationIfRecords && context.RodeoTypePayoffMasters.Any(x => x.RodeoTypeId == rodeoTypeId
				&& x.EventId == EventIds.Team)))
					context.RodeoTypePayoffMasters.AddOrUpdate(
						c => new { c.RodeoTypeId, c.EventId, c.GoCount, c.Finals },
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 1,
							Finals = false,
							PayoffDivider = 1.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 2,
							Finals = false,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 3,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 4,
							Finals = false,
							PayoffDivider = 6.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 5,
							Finals = false,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 6,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 7,
							Finals = false,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 8,
							Finals = false,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 9,
							Finals = false,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 10,
							Finals = false,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 1,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 2,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 3,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 4,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 5,
							Finals = true,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 6,
							Finals = true,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 7,
							Finals = true,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 8,
							Finals = true,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 9,
							Finals = true,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Team,
							GoCount = 10,
							Finals = true,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						}
					);

				// This block also uses the second table, the same as the TR and Team blocks. The
				// row keyed GoCount 1 with Finals true gets divider 5.0 and multiplier 2.0. The
				// non-finals GoCount 1 row, a distinct key, stays at 1.0 and 1.0. As in every
				// block, both settings of the skip flag leave the rows of other rodeo types alone,
				// because every query and every seeded row carries this call's rodeo type.
				if (!(skipPopulationIfRecords && context.RodeoTypePayoffMasters.Any(x => x.RodeoTypeId == rodeoTypeId
				&& x.EventId == EventIds.SteerRiding)))
					context.RodeoTypePayoffMasters.AddOrUpdate(
						c => new { c.RodeoTypeId, c.EventId, c.GoCount, c.Finals },
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 1,
							Finals = false,
							PayoffDivider = 1.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 2,
							Finals = false,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 3,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 4,
							Finals = false,
							PayoffDivider = 6.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 5,
							Finals = false,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 6,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 7,
							Finals = false,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 8,
							Finals = false,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 9,
							Finals = false,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 10,
							Finals = false,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 1,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 2,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 3,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 4,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 5,
							Finals = true,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 6,
							Finals = true,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 7,
							Finals = true,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 8,
							Finals = true,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 9,
							Finals = true,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SteerRiding,
							GoCount = 10,
							Finals = true,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						}
					);

				// This block again uses the second table. For this event, divider and multiplier
				// are both 2.0 only for non-finals GoCount 2 and 3 and finals GoCount 1 and 2. All
				// other rows keep multiplier 1.0. To check a changed value, find the row by go
				// count and finals flag: each of the twenty keys occurs exactly once in this call,
				// so no seed row in the block can overwrite another.
				if (!(skipPopulationIfRecords && context.RodeoTypePayoffMasters.Any(x => x.RodeoTypeId == rodeoTypeId
				&& x.EventId == EventIds.TeamRibbonRoping)))
					context.RodeoTypePayoffMasters.AddOrUpdate(
						c => new { c.RodeoTypeId, c.EventId, c.GoCount, c.Finals },
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 1,
							Finals = false,
							PayoffDivider = 1.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 2,
							Finals = false,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 3,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 4,
							Finals = false,
							PayoffDivider = 6.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 5,
							Finals = false,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 6,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 7,
							Finals = false,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 8,
							Finals = false,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 9,
							Finals = false,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 10,
							Finals = false,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 1,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 2,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 3,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 4,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 5,
							Finals = true,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 6,
							Finals = true,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 7,
							Finals = true,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 8,
							Finals = true,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 9,
							Finals = true,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.TeamRibbonRoping,
							GoCount = 10,
							Finals = true,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						}
					);

				// This event uses the second table, while CalvesSync, seeded earlier, uses the
				// first. The two blocks differ at non-finals GoCount 2, where this block has
				// 7.0/2.0 against 3.0/1.0. They also differ at finals GoCount 1, where this block
				// has 5.0/2.0 against 2.0/1.0. Each has its own existence check on its own event
				// id, so when the flag is true, rows stored for one event never cause the other to
				// be skipped.
				if (!(skipPopulationIfRecords && context.RodeoTypePayoffMasters.Any(x => x.RodeoTypeId == rodeoTypeId
				&& x.EventId == EventIds.Calves)))
					context.RodeoTypePayoffMasters.AddOrUpdate(
						c => new { c.RodeoTypeId, c.EventId, c.GoCount, c.Finals },
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 1,
							Finals = false,
							PayoffDivider = 1.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 2,
							Finals = false,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 3,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 4,
							Finals = false,
							PayoffDivider = 6.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 5,
							Finals = false,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 6,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 7,
							Finals = false,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 8,
							Finals = false,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 9,
							Finals = false,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 10,
							Finals = false,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 1,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 2,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 3,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 4,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 5,
							Finals = true,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 6,
							Finals = true,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 7,
							Finals = true,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 8,
							Finals = true,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 9,
							Finals = true,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.Calves,
							GoCount = 10,
							Finals = true,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						}
					);

				// This is the last block, with values identical to the second table used since TR.
				// After it, the method returns with up to 200 added or modified entities tracked
				// by the context and nothing written yet. With the flag true, a block that already
				// had stored rows contributes nothing to that count. The changes reach the
				// database only if the caller saves the context afterwards.
				if (!(skipPopulationIfRecords && context.RodeoTypePayoffMasters.Any(x => x.RodeoTypeId == rodeoTypeId
				&& x.EventId == EventIds.SW)))
					context.RodeoTypePayoffMasters.AddOrUpdate(
						c => new { c.RodeoTypeId, c.EventId, c.GoCount, c.Finals },
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 1,
							Finals = false,
							PayoffDivider = 1.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 2,
							Finals = false,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 3,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 4,
							Finals = false,
							PayoffDivider = 6.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 5,
							Finals = false,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 6,
							Finals = false,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 7,
							Finals = false,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 8,
							Finals = false,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 9,
							Finals = false,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 10,
							Finals = false,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 1,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 2,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 2.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 3,
							Finals = true,
							PayoffDivider = 5.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 4,
							Finals = true,
							PayoffDivider = 7.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 5,
							Finals = true,
							PayoffDivider = 8.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 6,
							Finals = true,
							PayoffDivider = 9.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 7,
							Finals = true,
							PayoffDivider = 10.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 8,
							Finals = true,
							PayoffDivider = 11.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 9,
							Finals = true,
							PayoffDivider = 12.0M,
							PayoffMultiplier = 1.0M
						},
						new RodeoTypePayoffMaster
						{
							RodeoTypeId = rodeoTypeId,
							EventId = EventIds.SW,
							GoCount = 10,
							Finals = true,
							PayoffDivider = 13.0M,
							PayoffMultiplier = 1.0M
						}
					);
			}
		}
	}
}
