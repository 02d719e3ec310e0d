/*
 * Seeds fixed lookup rows for the local secretary-system database: fee codes, money codes, events,
 * event selections and their links, organizations, animal types and card kinds. Each method
 * upserts a fixed list through AddOrUpdate keyed on the row id, so a rerun rewrites listed rows to
 * these values and leaves unlisted rows in place. Only two methods delete: the events seed removes
 * one row by id, and the link seed clears every link before restaging them. Most methods only
 * stage changes; the event and link seeds call SaveChanges themselves. Card kinds read
 * organizations back from the database, so organization rows must already be saved when that
 * method runs.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;

namespace Jalranor.SecretarySystem.Data.Local.Migrations
{
    public partial class SecretarySystemConfiguration : DbMigrationsConfiguration<SecretarySystemUnitOfWork>
    {
        /// <summary>
        /// Stages twelve fee codes. Only Procom and Insurance are marked RodeoLevel, and only Entry
        /// is marked IncludeInPayoff, so any code that reads these flags treats every other fee as
        /// event-level and outside the payoff.
        /// </summary>
        private void SeedFeeCodes(SecretarySystemUnitOfWork context)
        {
            // AddOrUpdate matches existing rows on FeeCodeId and overwrites their columns. For
            // example, if the Entry row's Description was edited to "Entries", a rerun sets it
            // back to "Entry". Rows whose id is not in this array are neither changed nor deleted.
            context.FeeCodes.AddOrUpdate(
                c => c.FeeCodeId,
                new[]
                {
                    new FeeCode{FeeCodeId = FeeCodeIds.Unknown, Code = "UNKNOWN", Description = "Unknown", RodeoLevel = false, IncludeInPayoff = false},
                    new FeeCode{FeeCodeId = FeeCodeIds.Entry, Code = "ENTRY", Description = "Entry", RodeoLevel = false, IncludeInPayoff = true},
                    new FeeCode{FeeCodeId = FeeCodeIds.StockCharge, Code = "STOCK", Description = "Stock Charge", RodeoLevel = false, IncludeInPayoff = false},
                    new FeeCode{FeeCodeId = FeeCodeIds.DayMoney, Code = "DAY", Description = "Day Money", RodeoLevel = false, IncludeInPayoff = false},
                    new FeeCode{FeeCodeId = FeeCodeIds.MountMoney, Code = "MOUNT", Description = "Mount Money", RodeoLevel = false, IncludeInPayoff = false},
                    new FeeCode{FeeCodeId = FeeCodeIds.Procom, Code = "PROCOM", Description = "Procom", RodeoLevel = true, IncludeInPayoff = false},
                    new FeeCode{FeeCodeId = FeeCodeIds.ElectricEye, Code = "EYE", Description = "Electric Eye", RodeoLevel = false, IncludeInPayoff = false},
                    new FeeCode{FeeCodeId = FeeCodeIds.Insurance, Code = "INS", Description = "Insurance", RodeoLevel = true, IncludeInPayoff = false},
                    new FeeCode{FeeCodeId = FeeCodeIds.Circuit, Code = "CIR", Description = "Circuit", RodeoLevel = false, IncludeInPayoff = false},
                    new FeeCode{FeeCodeId = FeeCodeIds.Finals, Code = "FINALS", Description = "Finals", RodeoLevel = false, IncludeInPayoff = false},
                    new FeeCode{FeeCodeId = FeeCodeIds.AdditionalCompetition, Code = "ADDTL COMP", Description = "Additional Competition", RodeoLevel = false, IncludeInPayoff = false},
                    new FeeCode{FeeCodeId = FeeCodeIds.GBGroundFee, Code = "GROUND", Description = "GB Ground Fee", RodeoLevel = false, IncludeInPayoff = false}
                });
        }

        /// <summary>
        /// Stages the five money codes. Each row carries only an id and a description, so the
        /// meaning of each code lives in the MoneyCodeIds values that other code uses.
        /// </summary>
        private void SeedMoneyCodes(SecretarySystemUnitOfWork context)
        {
            // This is an upsert keyed on MoneyCodeId. Running the seed again changes only
            // descriptions that differ and never adds duplicates.
            context.MoneyCodes.AddOrUpdate(
                c => c.MoneyCodeId,
                new[]
                {
                    new MoneyCode { MoneyCodeId = MoneyCodeIds.CommitteePurse, Description = "Committee Purse" },
                    new MoneyCode { MoneyCodeId = MoneyCodeIds.SponsorPurse, Description = "Sponsor Purse" },
                    new MoneyCode { MoneyCodeId = MoneyCodeIds.FinalsAmount, Description = "Finals Amount" },
                    new MoneyCode { MoneyCodeId = MoneyCodeIds.CommitteeEventMoney, Description = "Committee Event Money" },
                    new MoneyCode { MoneyCodeId = MoneyCodeIds.AdditionalCompensation, Description = "Additional Compensation" }
                });
        }

        /// <summary>
        /// Seeds the competition events and then drops the retired one. Barrel Racing and Breakaway
        /// Roping belong to WPRA, All-Around sets no organization, and every other event belongs to
        /// JALRANOR.
        /// </summary>
        private void SeedEvents(SecretarySystemUnitOfWork context)
        {
            // DisplayOrder is the sort key, not the id. BB sorts first at 1 and LB sorts at 12.
            // Unknown is set to 22, so it sorts after every real event. All-Around leaves
            // OrganizationId unset, so it gets that property's default value.
            context.Events.AddOrUpdate(
                c => c.EventId,
                new[]
                {
                    new Event{ EventId = EventIds.Unknown, OrganizationId = OrganizationIds.JALRANOR, Code = "UK", Description = "Unknown", DisplayOrder = 22, EventType = EventType.Riding, AnimalType = AnimalTypeIds.NA},
                    new Event{ EventId = EventIds.BB, OrganizationId = OrganizationIds.JALRANOR, Code = "BB", Description = "Bareback Riding", DisplayOrder = 1, EventType = EventType.Riding, AnimalType = AnimalTypeIds.Horse},
                    new Event{ EventId = EventIds.SW, OrganizationId = OrganizationIds.JALRANOR, Code = "SW", Description = "Steer Wrestling", DisplayOrder = 2, EventType = EventType.Timed, AnimalType = AnimalTypeIds.Steer},
                    new Event{ EventId = EventIds.TRHD, OrganizationId = OrganizationIds.JALRANOR, Code = "TRHD", Description = "Team Roping (Headers)", DisplayOrder = 4, EventType = EventType.Timed, AnimalType = AnimalTypeIds.Calf},
                    new Event{ EventId = EventIds.TRHL, OrganizationId = OrganizationIds.JALRANOR, Code = "TRHL", Description = "Team Roping (Heelers)", DisplayOrder = 5, EventType = EventType.Timed, AnimalType = AnimalTypeIds.Calf},
                    new Event{ EventId = EventIds.SB, OrganizationId = OrganizationIds.JALRANOR, Code = "SB", Description = "Saddle Bronc Riding", DisplayOrder = 6, EventType = EventType.Riding, AnimalType = AnimalTypeIds.Horse},
                    new Event{ EventId = EventIds.TD, OrganizationId = OrganizationIds.JALRANOR, Code = "TD", Description = "Tie-down Roping", DisplayOrder = 7, EventType = EventType.Timed, AnimalType = AnimalTypeIds.Calf},
                    new Event{ EventId = EventIds.GB, OrganizationId = OrganizationIds.WPRA, Code = "GB", Description = "Barrel Racing", DisplayOrder = 8, EventType = EventType.Timed, AnimalType = AnimalTypeIds.NA},
                    new Event{ EventId = EventIds.SR, OrganizationId = OrganizationIds.JALRANOR, Code = "SR", Description = "Steer Roping", DisplayOrder = 9, EventType = EventType.Timed, AnimalType = AnimalTypeIds.Steer},
                    new Event{ EventId = EventIds.BR, OrganizationId = OrganizationIds.JALRANOR, Code = "BR", Description = "Bull Riding", DisplayOrder = 10, EventType = EventType.Riding, AnimalType = AnimalTypeIds.Bull},
                    new Event{ EventId = EventIds.AA, Code = "AA", Description = "All-Around", DisplayOrder = 11, EventType = EventType.AllAround, AnimalType = AnimalTypeIds.NA},
                    new Event{ EventId = EventIds.LB, OrganizationId = OrganizationIds.WPRA, Code = "LB", Description = "Breakaway Roping", DisplayOrder = 12, EventType = EventType.Timed, AnimalType = AnimalTypeIds.Calf}
                });

            // The lookup runs against the database, not the rows just staged. It returns null once
            // the row with enum value 10 is gone, which makes later runs of this seed skip the
            // removal.
            var toRemove = context.Events.FirstOrDefault(e => e.EventId == (EventIds)10);

            // Removal and the save happen only when the row exists. On a database that never held
            // that id, nothing is deleted and nothing is saved here.
            if (toRemove != null)
            {
                context.Events.Remove(toRemove);

                // This save commits the pending event upserts above together with the removal, not
                // just the deletion.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Stages nine user-facing event choices. Team Roping appears once, as TR, even though
        /// events split it into headers and heelers. Rough-stock events get DisplayOrder 1 to 3 (BB
        /// 1, SB 2, BR 3), so they list before the timed events (TD 4, SW 5, TR 6, SR 7, GB 8, LB
        /// 9). The array order is not the display order.
        /// </summary>
        private void SeedEventSelection(SecretarySystemUnitOfWork context)
        {
            // Upsert keyed on EventSelectionID. The display text, order and rough-stock flag of an
            // existing selection are overwritten with these values on every run.
            context.EventSelections.AddOrUpdate(
                e => e.EventSelectionID,
                new[]
                {
                    new EventSelection
                    {
                        // IsRoughStockEvent is true only for Bareback, Saddle Bronc and Bull
                        // Riding here. Every other selection is false.
                        EventSelectionID = EventSelectionIds.BB,
                        DisplayValue = "Bareback Riding",
                        DisplayOrder = 1,
                        IsRoughStockEvent = true
                    },
                    new EventSelection
                    {
                        EventSelectionID = EventSelectionIds.SW,
                        DisplayValue = "Steer Wrestling",
                        DisplayOrder = 5,
                        IsRoughStockEvent = false
                    },
                    new EventSelection
                    {
                        EventSelectionID = EventSelectionIds.TR,
                        DisplayValue = "Team Roping",
                        DisplayOrder = 6,
                        IsRoughStockEvent = false
                    },
                    new EventSelection
                    {
                        EventSelectionID = EventSelectionIds.SB,
                        DisplayValue = "Saddle Bronc Riding",
                        DisplayOrder = 2,
                        IsRoughStockEvent = true
                    },
                    new EventSelection
                    {
                        EventSelectionID = EventSelectionIds.TD,
                        DisplayValue = "Tie-Down Roping",
                        DisplayOrder = 4,
                        IsRoughStockEvent = false
                    },
                    new EventSelection
                    {
                        EventSelectionID = EventSelectionIds.GB,
                        DisplayValue = "Barrel Racing",
                        DisplayOrder = 8,
                        IsRoughStockEvent = false
                    },
                    new EventSelection
                    {
                       EventSelectionID = EventSelectionIds.LB,
                       DisplayValue = "Breakaway Roping",
                       DisplayOrder = 9,
                       IsRoughStockEvent = false
                    },
                    new EventSelection
                    {
                        EventSelectionID = EventSelectionIds.SR,
                        DisplayValue = "Steer Roping",
                        DisplayOrder = 7,
                        IsRoughStockEvent = false
                    },
                    new EventSelection
                    {
                        EventSelectionID = EventSelectionIds.BR,
                        DisplayValue = "Bull Riding",
                        DisplayOrder = 3,
                        IsRoughStockEvent = true
                    }
                });
        }

        /// <summary>
        /// Rebuilds the mapping from events to selections. Ten links are staged; both team roping
        /// events (TRHD and TRHL) point to the single TR selection. Unknown and All-Around get no
        /// link.
        /// </summary>
        private void SeedEventSelectionLink(SecretarySystemUnitOfWork context)
        {
            // Clears every existing link first. Without this, links from earlier runs would
            // survive, because AddOrUpdate only inserts or updates.
            context.EventSelectionLinks.RemoveRange(context.EventSelectionLinks);
            // The deletion is committed on its own, before the new links are staged. The new links
            // stay pending until a later save.
            context.SaveChanges();

            // Each new link sets only EventID and EventSelectionID. After the clear above, the
            // table holds only these pairs once they are saved.
            context.EventSelectionLinks.AddOrUpdate(
                e => e.EventSelectionLinkID,
                new[]
                {
                    new EventSelectionLink
                    {
                        // Links refer to events and selections by id. Those ids match the ones
                        // staged in the event and selection seeds, so the three lists must stay in
                        // step when an id is added or renamed.
                        EventID = EventIds.BB,
                        EventSelectionID = EventSelectionIds.BB
                    },
                    new EventSelectionLink
                    {
                        EventID = EventIds.SW,
                        EventSelectionID = EventSelectionIds.SW
                    },
                    new EventSelectionLink
                    {
                        EventID = EventIds.TRHD,
                        EventSelectionID = EventSelectionIds.TR
                    },
                    new EventSelectionLink
                    {
                        EventID = EventIds.TRHL,
                        EventSelectionID = EventSelectionIds.TR
                    },
                    new EventSelectionLink
                    {
                        EventID = EventIds.SB,
                        EventSelectionID = EventSelectionIds.SB
                    },
                    new EventSelectionLink
                    {
                        EventID = EventIds.TD,
                        EventSelectionID = EventSelectionIds.TD
                    },
                    new EventSelectionLink
                    {
                        EventID = EventIds.GB,
                        EventSelectionID = EventSelectionIds.GB
                    },
                    new EventSelectionLink
                    {
                        EventID = EventIds.LB,
                        EventSelectionID = EventSelectionIds.LB
                    },
                    new EventSelectionLink
                    {
                        EventID = EventIds.SR,
                        EventSelectionID = EventSelectionIds.SR
                    },
                    new EventSelectionLink
                    {
                        EventID = EventIds.BR,
                        EventSelectionID = EventSelectionIds.BR
                    }
                }
            );
        }

        /// <summary>
        /// Stages the five organizations that events and card kinds refer to by OrganizationIds.
        /// </summary>
        private void SeedOrganizations(SecretarySystemUnitOfWork context)
        {
            Country us = context.Countries.Where(x => x.CountryId == CountryIds.United_States).FirstOrDefault();
            Country ca = context.Countries.Where(x => x.CountryId == CountryIds.Canada).FirstOrDefault();
            Country mx = context.Countries.Where(x => x.CountryId == CountryIds.Mexico).FirstOrDefault();
            State tx = context.States.Include(x => x.Country).Where(x => x.StateId == StateIds.Texas).FirstOrDefault();
            State ks = context.States.Include(x => x.Country).Where(x => x.StateId == StateIds.Kansas).FirstOrDefault();
            State al = context.States.Include(x => x.Country).Where(x => x.StateId == StateIds.CA_Alberta).FirstOrDefault();

            // Upsert keyed on OrganizationId, so codes and names are reset to these values on each
            // run. The rows are not saved here, and the card-type seed queries them from the
            // database, so a save must come between the two.
            context.Organizations.AddOrUpdate(
               c => c.OrganizationId,
               new[]
               {
                    new Organization { OrganizationId = OrganizationIds.JALRANOR, Code = "JALRANOR", Name = "Professional Rodeo Cowboys Association" },
                    new Organization { OrganizationId = OrganizationIds.WPRA, Code = "WPRA", Name = "Women's Professional Rodeo Association" },
                    new Organization { OrganizationId = OrganizationIds.CPRA, Code = "CPRA", Name = "Canadian Professional Rodeo Association" },
                    new Organization { OrganizationId = OrganizationIds.MRF   , Code = "MRF", Name = "Mexican Rodeo Federation" },
                    new Organization { OrganizationId = OrganizationIds.LocalEntrants , Code = "LOCAL", Name = "Local Entrants" }
               }
           );
        }

        /// <summary>
        /// Stages the five animal types that events point to through their AnimalType values. N/A
        /// covers events with no stock, such as Barrel Racing and All-Around.
        /// </summary>
        private void SeedAnimalTypes(SecretarySystemUnitOfWork context)
        {
            // Upsert keyed on AnimalTypeId; existing descriptions are overwritten and no rows are
            // removed.
            context.AnimalTypes.AddOrUpdate(
                c => c.AnimalTypeId,
                new[]
                {
                    new AnimalType { AnimalTypeId = AnimalTypeIds.Horse, Description = "Horse"},
                    new AnimalType { AnimalTypeId = AnimalTypeIds.Bull, Description = "Bull"},
                    new AnimalType { AnimalTypeId = AnimalTypeIds.Steer, Description = "Steer"},
                    new AnimalType { AnimalTypeId = AnimalTypeIds.Calf, Description = "Calf"},
                    new AnimalType { AnimalTypeId = AnimalTypeIds.NA, Description = "N/A"}
                });
        }

        /// <summary>
        /// Seeds the membership card kinds. There is a card and a permit for each association, plus
        /// First Year and Local, each with a one-letter LegacyPrefix, and the JALRANOR Purchase,
        /// Team Purchase and Permitted Performer kinds, which have none.
        /// </summary>
        private void SeedCardTypes(SecretarySystemUnitOfWork context)
        {
            // These queries go to the database, so they see only saved organizations. If any of
            // the five is missing, FirstOrDefault returns null and reading its OrganizationId
            // below throws a NullReferenceException.
            Organization jalranor = context.Organizations.Where(x => x.OrganizationId == OrganizationIds.JALRANOR).FirstOrDefault();
            Organization wpra = context.Organizations.Where(x => x.OrganizationId == OrganizationIds.WPRA).FirstOrDefault();
            Organization cpra = context.Organizations.Where(x => x.OrganizationId == OrganizationIds.CPRA).FirstOrDefault();
            Organization mrf = context.Organizations.Where(x => x.OrganizationId == OrganizationIds.MRF).FirstOrDefault();
            Organization local = context.Organizations.Where(x => x.OrganizationId == OrganizationIds.LocalEntrants).FirstOrDefault();

            // Each card kind sets both the Organization navigation and the OrganizationId key from
            // the same loaded row, so the two cannot disagree. Purchase, Team Purchase and
            // Permitted Performer leave LegacyPrefix unset, so it keeps its default value on
            // insert.
            context.CardTypes.AddOrUpdate(
               c => c.CardTypeId,
               new[]
               {
                    new CardType { CardTypeId = CardTypeIds.JALRANORCard,   Description = "Card",     Organization = jalranor,  OrganizationId = jalranor.OrganizationId,  LegacyPrefix = "C"},
                    new CardType { CardTypeId = CardTypeIds.JALRANORPermit, Description = "Permit",    Organization = jalranor,  OrganizationId = jalranor.OrganizationId,  LegacyPrefix = "P"},
                    new CardType { CardTypeId = CardTypeIds.WPRACard,   Description = "Card",      Organization = wpra,  OrganizationId = wpra.OrganizationId,  LegacyPrefix = "W"},
                    new CardType { CardTypeId = CardTypeIds.WPRAPermit, Description = "Permit",     Organization = wpra,  OrganizationId = wpra.OrganizationId,  LegacyPrefix = "R"},
                    new CardType { CardTypeId = CardTypeIds.CPRACard,   Description = "Card",      Organization = cpra,  OrganizationId = cpra.OrganizationId,  LegacyPrefix = "X"},
                    new CardType { CardTypeId = CardTypeIds.CPRAPermit, Description = "Permit",     Organization = cpra,  OrganizationId = cpra.OrganizationId,  LegacyPrefix = "Y"},
                    new CardType { CardTypeId = CardTypeIds.MRFCard,    Description = "Card",      Organization = mrf,   OrganizationId = mrf.OrganizationId,   LegacyPrefix = "M"},
                    new CardType { CardTypeId = CardTypeIds.MRFPermit,  Description = "Permit",    Organization = mrf,   OrganizationId = mrf.OrganizationId,   LegacyPrefix = "N"},
                    new CardType { CardTypeId = CardTypeIds.JALRANORFirstYear,    Description = "First Year", Organization = jalranor,  OrganizationId = jalranor.OrganizationId,  LegacyPrefix = "F"},
                    new CardType { CardTypeId = CardTypeIds.LocalEntrant, Description = "Local",      Organization = local, OrganizationId = local.OrganizationId, LegacyPrefix = "L"},
                    new CardType { CardTypeId = CardTypeIds.Purchase,     Description = "Purchase",      Organization = jalranor,  OrganizationId = jalranor.OrganizationId},
                    new CardType { CardTypeId = CardTypeIds.TeamPurchase, Description = "Team Purchase", Organization = jalranor,  OrganizationId = jalranor.OrganizationId},
                    new CardType { CardTypeId = CardTypeIds.PermittedPerformer, Description = "Permitted Performer", Organization = jalranor,  OrganizationId = jalranor.OrganizationId}
               }
           );
        }
    }
}
