/*
 * Declares no members; it carries only what ZensavanModelBase provides.
 */
namespace Jalranor.Common.Models
{
    public class ContestantIntakeModel : ZensavanModelBase
    {
    }
}
