namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    #region

    using System;
    using System.Linq;
    using System.Collections;
    using System.Data.Entity;
    using System.Threading.Tasks;

    using Common;
    using Common.Enum;

    using Data.Local.Entity;

    #endregion

    /// <summary>
    /// Collects, for one rodeo, every member whose payments exceed cashback plus fees, with
    /// organization, card prefix and the codes of the events entered.
    /// </summary>
    public class CreditDueDataSource : IDataSource
    {
        #region Public Properties
        public Type DataType
        {
            get
            {
                return typeof(CreditDueData);
            }
        }
        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// The service argument is not used; both overloads return the same rows.
        /// </summary>
        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return this.GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // Single throws when "@RodeoId" is missing or appears twice; a value that does not
            // parse as an int falls back to rodeo 0.
            var rodeoId =
                report.ReportParameters.Single(p => p.Name == "@RodeoId")
                    .ParameterValue
                    .ToNullableSafeInt() ?? 0;

            using(var uow = UnitOfWorkFactory.GetUnitOfWork())
            {
                // Fees and mount money are read in a separate query and joined back in memory by
                // MemberId.
                var fees =
                    await uow.MemberRepository
                        .Query()
                        .Where(m => m.RodeoId == rodeoId)
                        .Select(m => new { m.MemberId , m.Fees , MountMoney = m.Mount })
                        .ToListAsync();

                // Left join, so a member with no fee row still shows, with fees and mount money
                // counted as 0.
                var unitFinances =
                    (from p in await uow.MemberRepository
                                   .Query()
                                   .Where(m => m.RodeoId == rodeoId)
                                   .Select(m => new { m.MemberId , m.Payments , m.Cashback })
                                   .ToListAsync()
                     join f in fees on p.MemberId equals f.MemberId into pg
                     from f in pg.DefaultIfEmpty()
                     select
                         new
                             {
                                 // Credits is payments less cashback less fees, e.g. 300 paid, 20
                                 // cashback, 250 fees gives 30 in credit.
                                 p.MemberId ,
                                 Fees = f == null ? 0 : f.Fees ,
                                 p.Payments ,
                                 Credits = p.Payments - p.Cashback - (f == null ? 0 : f.Fees) ,
                                 MountMoney = f == null ? 0 : f.MountMoney ,
                                 p.Cashback
                             }).ToList();

                // ToList runs this query at once, so the per-member event lookup below filters in
                // memory.
                var eventQuery = uow.EventSelectionRepository.Query()
                                 .Where(e => e.RodeoId == rodeoId)
                                 .Select(
                                     e =>
                                     new
                                     {
                                         MemberId = e.MemberId , EventOrder = e.Event.Order , e.Event.EventCode
                                     })
                                 .ToList();

                // Only MemberId is loaded; it just marks who has an office payment.
                var officePayments =
                    await uow.OfficePaymentRepository
                        .Query()
                        .Where(p => p.RodeoId == rodeoId)
                        .Select(
                            p => new { p.MemberId })
                        .ToListAsync();

                // Rides with no member are filtered out, so only rides tied to a contestant count.
                var rides =
                    await uow.RideRepository
                        .Query(r => r.MemberId.HasValue)
                        .Where(r => r.RodeoId == rodeoId)
                        .Select(r => new { r.MemberId })
                        .ToListAsync();

                // This joins an in-memory list to repository queries, so the join runs as LINQ to
                // Objects and reads the member, card type and organization tables in full.
                return (from uf in unitFinances
                        join m in uow.MemberRepository.Query() on uf.MemberId equals m.MemberId
                        join ct in uow.CardTypeRepository.Query() on m.CardTypeId equals ct.CardTypeId
                        join o in uow.OrganizationRepository.Query() on ct.OrganizationId equals
                            (OrganizationIds?)o.OrganizationId
                        let events = eventQuery.Where(e => e.MemberId == m.MemberId)
                                         .OrderBy(e => e.EventOrder)
                                         .Select(e => e.EventCode)
                        where m.RodeoId == rodeoId && uf.Credits > 0
                        orderby o.OrganizationId, m.PublishName
                        select
                            new
                                {
                                    // Only rows with credit above zero reach here, ordered by
                                    // organization and then by published name.
                                    o.OrganizationId,
                                    OrganizationName = o.Code,
                                    ContestantName = m.PublishName,
                                    m.MemberId,
                                    ct.LegacyPrefix,
                                    m.MemberNumber,
                                    uf.Fees,
                                    uf.Payments,
                                    uf.Credits,
                                    uf.Cashback,
                                    PaidAtOffice = uf.MountMoney,
                                    HasOfficePayment = officePayments.Any(p => p.MemberId == m.MemberId),
                                    HasRides = rides.Any(r => r.MemberId == m.MemberId),
                                    Events = events.ToList()
                                }).Select(
                               s =>
                               new CreditDueData
                                   {
                                       OrganizationId = s.OrganizationId ,
                                       OrganizationName = s.OrganizationName ,
                                       ContestantName = s.ContestantName ,
                                       MemberId = s.MemberId ,
                                       LegacyPrefix = s.LegacyPrefix ,
                                       MemberNumber = s.MemberNumber ,
                                       Fees = s.Fees ,
                                       Payments = s.Payments ,
                                       Credits = s.Credits ,
                                       Cashback = s.Cashback ,
                                       Paid = s.PaidAtOffice ,
                                       CheckToJALRANOR = false ,
                                       Events = string.Join(", " , s.Events)
                                   }).ToList();
            }
        }
        #endregion
    }
}
