/*
 * Gathers report rows from the local database with no-tracking reads and shapes them in memory.
 * Each method resolves a unit of work from the Caliburn.Micro container, loads the rodeo's rows
 * with the navigations it needs, and projects them into report row classes. The unpaid fees report
 * does not work out fees itself: GetContestantBalancesAsync asks the fee maintenance service for
 * every member's balance, and the report keeps only the balances above zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Reporting;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Reads the rows of the rodeo, stock list, unpaid fees and walk-up reports from the local
    /// database. Each call takes its own unit of work from the container, as ServiceBase does.
    /// </summary>
    public static class DataService
    {
        /// <summary>
        /// One contestant who still owes fees; Events holds the codes of the events entered.
        /// </summary>
        public class UnpaidFeesRecord
        {
            /// <summary>
            /// Taken from the card type's organization when the member has a card type, otherwise
            /// from the member; the report sorts on it first.
            /// </summary>
            public OrganizationIds OrganizationId { get; set; }
            public string OrganizationName { get; set; }
            public int MemberId { get; set; }
            public string ContestantName { get; set; }
            public string LegacyPrefix { get; set; }
            public int MemberNumber { get; set; }
            /// <summary>
            /// Event codes in display order, without repeats.
            /// </summary>
            public List<string> Events { get; set; }
            public decimal Fees { get; set; }
            /// <summary>
            /// True when any payment of the balance uses the office payment method.
            /// </summary>
            public bool PaidAtOffice { get; set; }
            /// <summary>
            /// True when the member has any ride of the rodeo for which HasCompeted returns true.
            /// </summary>
            public bool Competed { get; set; }
        }

        /// <summary>
        /// The single header row of a rodeo report: rodeo details, secretary, number of
        /// performances and the logos (the rodeo's own image, and the default image for the
        /// organization logo).
        /// </summary>
        public static async Task<IEnumerable> GetRodeoData(int rodeoId)
        {
            // The class is static and holds no state, so every call resolves its own unit of work
            // here.
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            var rodeo = await uow.Rodeos.AsNoTracking()
                .Include(r => r.RodeoSeason)
                .Include(r => r.RodeoState)
                .FirstOrDefaultAsync(r => r.RodeoId == rodeoId);
            // An unknown rodeo yields an empty list, not null.
            if (rodeo == null)
            {
                return new List<RodeoData>();
            }

            // Only Performance and ExtendedPerformance competitions count toward PerformanceCount;
            // other competition types are left out.
            var performanceCount = await uow.Competitions.CountAsync(c => c.RodeoId == rodeoId &&
                (c.CompetitionType == CompetitionType.Performance || c.CompetitionType == CompetitionType.ExtendedPerformance));
            // The default image is the one tied to neither a rodeo nor a report; FirstOrDefault
            // gives null when no such image is stored.
            var defaultLogo = await uow.ReportImages.AsNoTracking()
                .Where(i => i.RodeoId == null && i.ReportId == null)
                .Select(i => i.Image).FirstOrDefaultAsync();
            // When the rodeo has no image of its own, RodeoLogo falls back to the default image
            // below.
            var rodeoLogo = await uow.ReportImages.AsNoTracking()
                .Where(i => i.RodeoId == rodeoId)
                .Select(i => i.Image).FirstOrDefaultAsync();

            return new List<RodeoData>
            {
                new RodeoData
                {
                    // SeasonYear falls back to the start date's year when the rodeo has no season.
                    RodeoId = rodeo.RodeoId,
                    SeasonYear = rodeo.RodeoSeason?.SeasonYear ?? rodeo.StartDate.Year,
                    RodeoName = rodeo.Name,
                    City = rodeo.RodeoCity,
                    State = rodeo.RodeoState?.Code,
                    RodeoNumber = rodeo.Number,
                    StartDate = rodeo.StartDate,
                    EndDate = rodeo.EndDate,
                    OrganizationLogo = defaultLogo,
                    RodeoLogo = rodeoLogo ?? defaultLogo,
                    Secretary = rodeo.SecretaryName,
                    PerformanceCount = performanceCount,
                    UseTagNumber = rodeo.UseTagNumber
                }
            };
        }

        /// <summary>
        /// The stock drawn for the rodeo in the selected events, with its contractor and the
        /// rodeo's own tag number, name, brand and delivery where those were set.
        /// </summary>
        public static async Task<List<StockListData>> GetStockListData(int rodeoId, EventSelectionIds[] eventSelectionIds)
        {
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            // All selection links are loaded once and used twice: first to turn the chosen
            // selections into event ids, then to give each stock row a selection id.
            var links = await uow.EventSelectionLinks.AsNoTracking().ToListAsync();
            // Example: two selections linked to events 1, 2 and 3 give event ids {1, 2, 3}; an
            // empty array gives no event ids and so no rows.
            var eventIds = links.Where(l => eventSelectionIds.Contains(l.EventSelectionID)).Select(l => l.EventID).ToList();

            var rodeoStock = await uow.RodeoStock.AsNoTracking()
                .Include(rs => rs.Event)
                .Include(rs => rs.Stock.Contractor)
                .Where(rs => rs.RodeoId == rodeoId && eventIds.Contains(rs.EventId))
                .ToListAsync();

            // The rodeo's own name and brand are used when they are not empty, otherwise the
            // stock's. Delivery falls back to the stock's value only when the rodeo value is
            // Unassigned. EventSelectionId takes the first link found for the event among all
            // links, not only among the chosen selections.
            return rodeoStock.Select(rs => new StockListData
            {
                RodeoId = rs.RodeoId,
                EventOrder = rs.Event?.DisplayOrder ?? 0,
                EventName = rs.Event?.Description,
                EventType = rs.Event?.EventType.ToString(),
                IsTimedEvents = rs.Event?.EventType == EventType.Timed,
                EventSelectionId = links.Where(l => l.EventID == rs.EventId).Select(l => l.EventSelectionID).FirstOrDefault(),
                StockId = rs.StockId,
                StockNumber = rs.StockId,
                TagNumber = rs.TagNumber,
                StockName = string.IsNullOrEmpty(rs.Name) ? rs.Stock?.Name : rs.Name,
                Brand = string.IsNullOrEmpty(rs.Brand) ? rs.Stock?.Brand : rs.Brand,
                Delivery = (rs.DeliveryType == DeliveryType.Unassigned && rs.Stock != null ? rs.Stock.DeliveryType : rs.DeliveryType).ToString(),
                ContractorName = rs.Stock?.Contractor?.Name
            }).ToList();
        }

        /// <summary>
        /// Every contestant of the rodeo whose balance (fees less payments plus cash back, as the
        /// fee screen works it out) is still above zero.
        /// </summary>
        public static async Task<List<UnpaidFeesRecord>> GetUnpaidFeesData(int rodeoId)
        {
            var result = new List<UnpaidFeesRecord>();
            foreach (var contestant in await GetContestantBalancesAsync(rodeoId))
            {
                // A balance of zero or below is skipped; for example, fees of 100 with payments of
                // 100 give 0 and no row.
                if (contestant.Balance.Balance <= 0)
                {
                    continue;
                }

                // Fees holds the outstanding balance, not the gross fees.
                result.Add(new UnpaidFeesRecord
                {
                    OrganizationId = contestant.Member.CardType?.OrganizationId ?? contestant.Member.OrganizationId,
                    OrganizationName = contestant.Member.CardType?.Organization?.Code,
                    MemberId = contestant.Member.MemberId,
                    ContestantName = contestant.Member.GetPublishName(),
                    LegacyPrefix = contestant.Member.CardType?.LegacyPrefix,
                    MemberNumber = contestant.Member.MemberNumber,
                    Events = contestant.Events,
                    Fees = contestant.Balance.Balance,
                    PaidAtOffice = contestant.Balance.Payments.Any(p => p.PaymentMethod == PaymentMethodType.PayAtJalranorOffice),
                    Competed = contestant.Competed
                });
            }

            return result.OrderBy(r => r.OrganizationId).ThenBy(r => r.ContestantName).ToList();
        }

        /// <summary>
        /// One row per event entered by a contestant whose entry is marked unofficial (a walk-up).
        /// </summary>
        public static async Task<IEnumerable> GetUnofficialWalkupData(int rodeoId)
        {
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            // Only rows whose Unofficial value is true are kept.
            var walkups = await uow.ContestantEvents.AsNoTracking()
                .Include(ce => ce.Member.CardType)
                .Include(ce => ce.Event)
                .Where(ce => ce.RodeoId == rodeoId && ce.Unofficial == true)
                .ToListAsync();

            // Sorted in memory by last name, first name and event display order; a contestant
            // entered in two events gives two rows.
            return walkups
                .OrderBy(ce => ce.Member.LastName).ThenBy(ce => ce.Member.FirstName).ThenBy(ce => ce.Event?.DisplayOrder)
                .Select(ce => new WalkupUnofficialData
                {
                    MemberId = ce.MemberId,
                    ContestantName = ce.Member.GetPublishName(),
                    LegacyPrefix = ce.Member.CardType?.LegacyPrefix,
                    MemberNumber = ce.Member.MemberNumber,
                    Event = ce.Event?.Description
                }).ToList();
        }

        /// <summary>
        /// Each contestant of the rodeo with the fee model of the fee screen, the codes of the
        /// events entered and whether any ride was competed. Used by the unpaid fees and credit
        /// due reports.
        /// </summary>
        internal static async Task<List<ContestantBalance>> GetContestantBalancesAsync(int rodeoId)
        {
            // The fee service is resolved from the container along with the unit of work. The
            // rodeo entity is loaded first because GetFeesForContestant takes it.
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            var feeService = IoC.Get<IFeeMaintenanceService>();
            var rodeo = await uow.Rodeos.AsNoTracking().FirstOrDefaultAsync(r => r.RodeoId == rodeoId);
            var result = new List<ContestantBalance>();
            // An unknown rodeo gives an empty list, which leaves the unpaid fees report empty as
            // well.
            if (rodeo == null)
            {
                return result;
            }

            // Members, entered events and rides are each read once for the rodeo and then matched
            // per member in memory, so inside the loop only the fee service is queried.
            var members = await uow.Members.AsNoTracking()
                .Include(m => m.CardType.Organization)
                .Where(m => m.RodeoId == rodeoId)
                .ToListAsync();
            // Only the member id, event code and display order are projected, which is all the
            // Events list needs.
            var events = await uow.ContestantEvents.AsNoTracking()
                .Where(ce => ce.RodeoId == rodeoId)
                .Select(ce => new { ce.MemberId, ce.Event.Code, ce.Event.DisplayOrder })
                .ToListAsync();
            var rides = await uow.Rides.AsNoTracking().Where(r => r.RodeoId == rodeoId).ToListAsync();

            foreach (var member in members)
            {
                // Fees are fetched one member after another, each call awaited in turn; a null
                // result drops the member from the list.
                var balance = await feeService.GetFeesForContestant(member.MemberId, rodeo, false);
                if (balance == null)
                {
                    continue;
                }

                // Events are sorted by display order before Distinct, so an event entered twice
                // shows its code once, in event order.
                result.Add(new ContestantBalance
                {
                    Member = member,
                    Balance = balance,
                    Events = events.Where(e => e.MemberId == member.MemberId).OrderBy(e => e.DisplayOrder).Select(e => e.Code).Distinct().ToList(),
                    Competed = rides.Any(r => r.MemberId == member.MemberId && r.HasCompeted())
                });
            }

            return result;
        }

        /// <summary>
        /// Carries a member, the fee service's balance, the event codes and the competed flag from
        /// GetContestantBalancesAsync to the fee reports.
        /// </summary>
        internal class ContestantBalance
        {
            public Member Member { get; set; }
            public Models.ContestantFeeModel Balance { get; set; }
            public List<string> Events { get; set; }
            public bool Competed { get; set; }
        }
    }
}
