/*
 * Publishes busy signals through an Rx subject: IsBusy pushes true and IsNotBusy pushes false, and
 * late subscribers receive only later signals.
 */
using System.Reactive.Subjects;

namespace Torvilix.ErpLight.Client.Services
{
    public class BusyProvider
    {
        private readonly Subject<bool> _busySubject = new();

        public IObservable<bool> BusyStream => _busySubject;

        public void IsBusy()
        {
            _busySubject.OnNext(true);
        }

        public void IsNotBusy()
        {
            _busySubject.OnNext(false);
        }
    }
}
