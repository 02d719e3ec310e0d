/*
 * Json.NET contract resolver that drops each property whose type's namespace contains the local
 * entity namespace; collection properties, whose type lies in System.Collections.Generic, are
 * kept.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Services
{
    public class ChildObjectContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization).Where(p => !(p.PropertyType?.Namespace?.Contains("Jalranor.SecretarySystem.Data.Local.Entity") ?? false)).ToList();
        }
    }
}
