/*
 * Narrows a FilteredElementCollector to elements of type T and returns them cast to T, choosing a
 * dedicated filter for room, area and space elements and their tags.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Revit.Extensions
{
    public static class CollectorExtensions
    {
        public static IEnumerable<T> OfClass<T>(this FilteredElementCollector collector)
        {
            // WherePasses and OfClass filter the passed collector in place, so the caller's
            // collector is narrowed too. Room, Area, Space and their tags go through their own
            // filters, and every other T goes through the class filter.
            if (typeof(T) == typeof(Room)) collector.WherePasses(new RoomFilter());
            else if (typeof(T) == typeof(Area)) collector.WherePasses(new AreaFilter());
            else if (typeof(T) == typeof(Autodesk.Revit.DB.Mechanical.Space)) collector.WherePasses(new Autodesk.Revit.DB.Mechanical.SpaceFilter());
            else if (typeof(T) == typeof(RoomTag)) collector.WherePasses(new RoomTagFilter());
            else if (typeof(T) == typeof(AreaTag)) collector.WherePasses(new AreaTagFilter());
            else if (typeof(T) == typeof(Autodesk.Revit.DB.Mechanical.SpaceTag)) collector.WherePasses(new Autodesk.Revit.DB.Mechanical.SpaceTagFilter());
            else collector.OfClass(typeof(T));
            // Cast is lazy and throws only when an element that is not a T is enumerated.
            return collector.Cast<T>();
        }
    }
}
