/*
 * Registers ProgramData as the row type for the program report. The two-argument GetData ignores
 * the service argument and forwards to the single-argument overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public partial class ProgramDataSource : IDataSource
    {
        public Type DataType
        {
            get => typeof(ProgramData);
        }

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }
    }
}
