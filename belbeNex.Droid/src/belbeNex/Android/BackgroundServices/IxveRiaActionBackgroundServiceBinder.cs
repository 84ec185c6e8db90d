/*
 * Binder returned from OnBind that gives bound clients direct access to the running service
 * instance.
 */
using Android.OS;

namespace belbeNex.Android.BackgroundServices
{
    public class IxveRiaActionBackgroundServiceBinder : Binder
    {
        private IxveRiaActionBackgroundService service;

        public IxveRiaActionBackgroundService Service
        {
            get
            {
                return this.service;
            }
        }

        public IxveRiaActionBackgroundServiceBinder(IxveRiaActionBackgroundService service)
        {
            this.service = service;
        }
    }
}
