/*
 * Finds duplicate waypoints by pairwise tests on GUID, source information, distance, name and
 * time. CreateDuplicatesDictionary walks the extant list and gathers the matches for each extant
 * waypoint from among the new waypoints. Each match is recorded under the first extant waypoint
 * that claims it, and the list-returning overloads flatten that map.
 */
using LorroZo.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorroZo.Models.GPSAssets.Waypoints
{
  public class WaypointDuplicates
  {
    /// <summary>
    /// Compares the list with itself. For example, if A and B share one position, the map holds A
    /// to [B]; B is then skipped as a key, so the result is [B] and A stays out of it.
    /// </summary>
    public static List<Waypoint> FindDuplicates(List<Waypoint> originalWaypoints, bool identicalLocation, bool useName, bool useDate, double rangeMetres = 0.0)
    {
      return FindDuplicates(originalWaypoints, originalWaypoints, identicalLocation, useName, useDate, rangeMetres);
    }

    public static List<Waypoint> FindDuplicates(List<Waypoint> newWaypoints, List<Waypoint> extantWaypoints, bool identicalLocation, bool useName, bool useDate, double rangeMetres = 0.0)
    {
      return CollateDuplicatesFromDictionary(
          CreateDuplicatesDictionary(newWaypoints, extantWaypoints, identicalLocation, useName, useDate, rangeMetres));
    }

    public static Dictionary<Waypoint, List<Waypoint>> CreateDuplicatesDictionary(List<Waypoint> newWaypoints, List<Waypoint> extantWaypoints, bool identicalLocation, bool useName, bool useDate, double rangeMetres = 0.0)
    {
      var duplicatesDictionary = new Dictionary<Waypoint, List<Waypoint>>();
      var foundDuplicates = new List<Waypoint>();

      foreach (var waypoint in extantWaypoints)
      {
        // Contains uses Waypoint.Equals, so a waypoint equal in value to one already claimed is
        // skipped too, not only the same instance.
        if (foundDuplicates.Contains(waypoint))
          continue;

        var duplicates = FindDuplicates(waypoint, newWaypoints, identicalLocation, useName, useDate, rangeMetres);
        var filteredDuplicates = duplicates.Where(w => !foundDuplicates.Contains(w)).ToList();

        if (filteredDuplicates.Any())
        {
          foundDuplicates.AddRange(filteredDuplicates);
          duplicatesDictionary[waypoint] = filteredDuplicates;
        }
      }

      return duplicatesDictionary;
    }

    public static List<Waypoint> CollateDuplicatesFromDictionary(Dictionary<Waypoint, List<Waypoint>> duplicatesDictionary)
    {
      var collatedList = new List<Waypoint>();
      foreach (var kvp in duplicatesDictionary)
      {
        collatedList.AddRange(kvp.Value);
      }

      return collatedList;
    }

    #region Utils

    public static List<Waypoint> FindDuplicates(Waypoint targetWaypoint, List<Waypoint> extantWaypoints, bool identicalLocation, bool useName, bool useDate, double rangeMetres = 0.0)
    {
      var duplicates = new List<Waypoint>();
      foreach (var extantWaypoint in extantWaypoints)
      {
        // Stops a waypoint matching itself when both lists are the same.
        if (ReferenceEquals(targetWaypoint, extantWaypoint))
          continue;

        if (IsDuplicate(targetWaypoint, extantWaypoint, identicalLocation, useName, useDate, rangeMetres))
        {
          duplicates.Add(extantWaypoint);
        }
      }

      return duplicates;
    }

    public static bool IsDuplicate(Waypoint waypointOne, Waypoint waypointTwo, bool identicalLocation, bool useName, bool useDate, double rangeMetres = 0.0)
    {
      var result = true;

      // A shared GUID, or equal source information, decides the match before any flag is checked.
      if (waypointOne.GUID == waypointTwo.GUID ||
          (waypointOne.AssetSourceInformation?.Equals(waypointTwo.AssetSourceInformation) ?? false))
      {
        return true;
      }

      var metresBetween = GetMetresBetween(waypointOne.Latitude, waypointOne.Longitude, waypointTwo.Latitude, waypointTwo.Longitude);
      var exactLocation = MathUtils.within_epsilon(metresBetween, 0.0, 0.001);
      // With identicalLocation set, only points within 0.001 m match. Otherwise the range gets 0.1
      // m of slack, so the default range of 0 accepts points up to 0.1 m apart.
      var withinRange = !identicalLocation && metresBetween <= rangeMetres + 0.1;

      // Names compare case-insensitively. While useName is set, a null first name never matches,
      // because the null result is not equal to true.
      var sameName = !useName || waypointOne.Name?.ToLower().Equals(waypointTwo.Name?.ToLower()) == result;
      var sameTime = !useDate || waypointOne.Time.EqualsExact(waypointTwo.Time);

      return sameName && sameTime && (exactLocation || withinRange);
    }

    /// <summary>
    /// Treats degree differences as flat, scaling longitude by the cosine of the second latitude
    /// and multiplying by 110250 m per degree; for example, 0.001 degrees of latitude gives 110.25
    /// m.
    /// </summary>
    private static double GetMetresBetween(double lat1, double lon1, double lat2, double lon2)
    {
      // assume a small area and an even distribution of amount of metres per distance
      const double multiplier = 110250.0;
      var dx = (lat1 - lat2);
      var dy = (lon1 - lon2) * Math.Cos(lat2 * Math.PI / 180.0);

      return multiplier * Math.Sqrt(dx * dx + dy * dy);
    }

    #endregion
  }
}
