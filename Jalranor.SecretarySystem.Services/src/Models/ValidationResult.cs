/*
 * Collects validation error messages in a list created by the constructor. The result counts as
 * valid while that list is empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Services.Models {
  public class ValidationResult {
    public ValidationResult() {
      this.ValidationErrors = new List<string>();
    }
    public bool IsValid => (this.ValidationErrors == null || !this.ValidationErrors.Any());
    public List<string> ValidationErrors { get; }

    public void AddErrorRange(IEnumerable<string> errors) {
      // List.AddRange throws on a null sequence, and duplicate messages are kept.
      this.ValidationErrors.AddRange(errors);
    }
    public void AddError(string error) => this.ValidationErrors.Add(error);
  }
}
