/*
 * Base for view models that hold releasable resources; each subclass supplies Dispose.
 */
using System;

namespace RalveZo.Morphis.UI.ViewModels
{
    public abstract class BaseControlViewModel : BaseViewModel, IDisposable
    {
        public abstract void Dispose();
    }
}
