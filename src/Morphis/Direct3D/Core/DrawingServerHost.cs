/*
 * Registers DrawingServer instances with Revit's DirectContext3D external service and makes them
 * active, removes them again by server id, and reports whether any registered DrawingServer draws
 * for a given document. The state these calls share is Revit's service registry; the sets held
 * here record only what this instance registered.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RalveZo.Morphis.Direct3D.Core
{
    public class DrawingServerHost
    {
        /// <summary>
        /// The documents which are used for drawing.
        /// </summary>
        private readonly HashSet<Document> documentList;
        /// <summary>
        /// List of DrawingServers we've registered with Revit.
        /// </summary>
        private readonly List<DrawingServer> serverList;

        /// <summary>
        /// Constructor of DrawingServerHost.
        /// </summary>
        public DrawingServerHost()
        {
            documentList = new HashSet<Document>();
            serverList = new List<DrawingServer>();
        }

        /// <summary>
        /// Adding a server alone does not make Revit draw it, so the new id is appended to the
        /// currently active ids, which keeps servers already drawing active. If the service is not
        /// a MultiServerService, nothing is registered, but the document is still recorded.
        /// </summary>
        public void RegisterServer(DrawingServer drawingServer)

        {
            ExternalService drawingService
              = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);
            MultiServerService multiServerService = drawingService as MultiServerService;

            if (null != multiServerService)
            {
                IList<System.Guid> serverIds = multiServerService.GetActiveServerIds();
                drawingService.AddServer(drawingServer);
                serverList.Add(drawingServer);
                serverIds.Add(drawingServer.GetServerId());
                multiServerService.SetActiveServers(serverIds);

                
            }

            documentList.Add(drawingServer.UIApp.ActiveUIDocument.Document);
          
        }


        /// <summary>
        /// Walks Revit's registered servers, ignoring those that are not DrawingServers or whose
        /// active document differs from the given server's, and removes the one with the given id.
        /// It then redraws all open views of that document so the geometry disappears, and stops.
        /// </summary>
        public void UnRegisterServer(DrawingServer drawingServer)
        {
            ExternalService drawingService
              = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);

            MultiServerService multiServerService = drawingService as MultiServerService;
            if (null == multiServerService)
                return;

            // An exception for one server is logged, and the scan moves on to the next.
            foreach (System.Guid guid in drawingService.GetRegisteredServerIds())
            {
                try
                {
                    DrawingServer server = drawingService.GetServer(guid) as DrawingServer;
                    if (server == null)
                        continue;

                    // Try to solve issue: Remove last Server when opening a new document
                    if (drawingServer?.UIApp.ActiveUIDocument?.Document != null && !drawingServer.UIApp.ActiveUIDocument.Document.Equals(server.UIApp.ActiveUIDocument.Document))
                        continue;

                    if (guid == drawingServer.GetServerId())
                    {
                        drawingService.RemoveServer(guid);
                        var uiDoc = new UIDocument(drawingServer.UIApp.ActiveUIDocument.Document);
                        uiDoc.UpdateAllOpenViews();
                        break;
                    }
                }
                catch (Exception exception)
                {
                    Debug.WriteLine(exception.Message);
                }
            }
        }

        /// <summary>
        /// True if any registered DrawingServer's application has the given document active. A null
        /// document, a service that is not a MultiServerService, or an exception gives false.
        /// </summary>
        public bool IsRegisterServer(Document document)
        {
            try
            {
                ExternalService drawingService
                    = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);

                MultiServerService multiServerService = drawingService as MultiServerService;
                if (null == multiServerService)
                    return false;

                foreach (System.Guid guid in drawingService.GetRegisteredServerIds())
                {
                    DrawingServer server = drawingService.GetServer(guid) as DrawingServer;
                    if (server == null)
                        continue;

                    if (document != null && document.Equals(server.UIApp.ActiveUIDocument.Document))
                        return true;
                }


            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
            }

            return false;
        }
    }
}
