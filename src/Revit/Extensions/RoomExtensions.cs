/*
 * Renames or renumbers a room, each in its own committed transaction, and reports whether the room
 * reads back the requested value.
 */
using Autodesk.Revit.DB.Architecture;

namespace RalveZo.Revit.Extensions
{
    public static class RoomExtensions
    {
        public static bool UpdateName(this Room r, string newName)
        {
            // Each call starts its own transaction, so it must run when no other transaction is
            // open on the document.
            using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(r.Document))
            {
                t.Start("Update Room Name");
                r.Name = newName;
                t.Commit();
            }
            return r.Name == newName;
        }

        public static bool UpdateNumber(this Room r, string newNum)
        {
            using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(r.Document))
            {
                t.Start("Update Room Number");
                r.Number = newNum;
                t.Commit();
            }
            return r.Number == newNum;
        }
    }
}
