/*
 * Translates between API filing-status strings and MessageFilingStatus using one table in both
 * directions.
 */
using System.Collections.Generic;
using System.Linq;
using TordeNia.Widget.Common.Data;

namespace TordeNia.DataAccess.Data
{
  public class MessageFilingStatusConverter
  {
    private static readonly Dictionary<string, MessageFilingStatus> Mapping =
      new Dictionary<string, MessageFilingStatus>
      {
        {"acknowledged", MessageFilingStatus.TriageComplete},
        {"resolved", MessageFilingStatus.TaskComplete},
        {"ignored", MessageFilingStatus.NoFurtherWork}
      };

    public static MessageFilingStatus Parse(string s)
    {
      // Matching is case-sensitive, and an unknown string yields the enum's zero value.
      return Mapping.GetValueOrDefault(s);
    }

    public static string ToString(MessageFilingStatus status)
    {
      var pair = Mapping.FirstOrDefault(
        e => e.Value == status);

      // A status with no entry yields a default pair with a null Key, so "none" is returned.
      return pair.Key ?? "none";
    }
  }
}
