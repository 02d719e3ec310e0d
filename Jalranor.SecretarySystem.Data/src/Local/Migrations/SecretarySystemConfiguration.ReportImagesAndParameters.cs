using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.IO;
using System.Linq;
using System;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;


namespace Jalranor.SecretarySystem.Data.Local.Migrations
{
  public partial class SecretarySystemConfiguration : DbMigrationsConfiguration<SecretarySystemUnitOfWork>
  {

    /// <summary>
    /// Keeps exactly one default report logo, the image row whose RodeoId and ReportId are both
    /// null, and makes it hold the current JALRANORLogoNew.png from the working directory.
    /// </summary>
    static void SeedReportImages(ISecretarySystemUnitOfWork context)
    {
      // Keeps the default image with the lowest ReportImageId and lists every other default copy
      // for deletion. With defaults 3, 7 and 9, ids 7 and 9 are removed.
      var reportImageIdsToDelete = context.ReportImages.Where(w => w.RodeoId == null && w.ReportId == null).OrderBy(o => o.ReportImageId).Skip(1).Select(s => s.ReportImageId).ToList();
      if(reportImageIdsToDelete.Any())
      {
        foreach (var reportImageId in reportImageIdsToDelete)
        {
          // A stub carrying only the key is attached as Deleted, so the rows are removed without
          // being loaded first.
          var reportImage = new ReportImage { ReportImageId = reportImageId };
          var entry = context.Entry(reportImage);
          entry.State = System.Data.Entity.EntityState.Deleted;
        }

        // The duplicates have to be gone before AddOrUpdate runs, because it matches on RodeoId
        // and ReportId and would find more than one default row.
        context.SaveChanges();
      }

      // Matching on the RodeoId and ReportId pair updates the one remaining default in place, or
      // inserts it when none exists. Running the seed again never adds a second copy.
      context.ReportImages.AddOrUpdate(ri => new { ri.RodeoId, ri.ReportId },
        new ReportImage
        {
          RodeoId = null,
          ReportId = null,
          Image = File.ReadAllBytes(Path.Combine(Environment.CurrentDirectory, "JALRANORLogoNew.png"))
        }
        );

      // If JALRANORLogoNew.png is missing from the working directory, ReadAllBytes throws before
      // this save, and only the duplicate removal above has been stored.
      context.SaveChanges();
    }

    /// <summary>
    /// Builds the standard report parameters. The Name of each one carries the @ prefix of the SQL
    /// parameter it feeds, and order sets its position among a report's parameters.
    /// </summary>
    static class ReportParameterFactory
    {
      public static ReportParameter RodeoId(int order)
      {
        return new ReportParameter
        {
          Name = "@RodeoId",
          Title = "Rodeo Id",
          Order = order,
          ParameterType = ReportParameterType.Hidden,
          DefaultValue = null
        };
      }

      public static ReportParameter GoNumber(int order)
      {
        return new ReportParameter
        {
          Name = "@GoNumber",
          Title = "Go Number",
          Order = order,
          ParameterType = ReportParameterType.Hidden,
          DefaultValue = null
        };
      }

      public static ReportParameter CompetitionId(int order)
      {
        return new ReportParameter
        {
          Name = "@CompetitionId",
          Title = "Competition Id",
          Order = order,
          ParameterType = ReportParameterType.Hidden,
          DefaultValue = null
        };
      }

      public static ReportParameter EventSelectionId(int order)
      {
        return new ReportParameter
        {
          Name = "@EventSelectionId",
          Title = "Event",
          Order = order,
          ParameterType = ReportParameterType.Hidden,
          DefaultValue = null
        };
      }

      /// <summary>
      /// WhatIf is the only parameter here with a default (off unless given), stored as the text
      /// "True" or "False" for a Boolean type.
      /// </summary>
      public static ReportParameter WhatIf(int order, bool defaultValue = false)
      {
        return new ReportParameter
        {
          Name = "@WhatIf",
          Title = "What If",
          Order = order,
          ParameterType = ReportParameterType.Boolean,
          DefaultValue = defaultValue ? "True" : "False"
        };
      }

      /// <summary>
      /// ChoiceValues names the source that the choices of this multivalued parameter come from.
      /// </summary>
      public static ReportParameter EventSelections(int order)
      {
        return new ReportParameter
        {
          Name = "@EventSelections",
          Title = "Events",
          Order = order,
          ParameterType = ReportParameterType.CheckBox,
          DefaultValue = null,
          ChoiceValues = "EventSelections"
        };
      }
    }
  }
}
