/*
 * Windows service base classes configured through attributes. ServiceAttribute on a service
 * subclass supplies the name and listen port, which the base constructor reads.
 * ServiceInstallerAttribute marks an installer class for installer tooling and supplies the names
 * that serviceinstaller registers for an automatic-start service under LocalSystem. service<T>
 * runs a tcpslistener<T> on ListenPort between service start and stop.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;

namespace g
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public string ServiceName { get; set; }
        public int ListenPort { get; set; }

        public ServiceAttribute(string name)
        {
            this.ServiceName = name;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceInstallerAttribute : RunInstallerAttribute
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }

        public ServiceInstallerAttribute(string name)
            : base(true)
        {
            this.ServiceName = name;
        }
    }

    public abstract class serviceinstaller : Installer
    {
        public serviceinstaller()
        {
            // The attribute is read from the concrete subclass, so a subclass without it fails at
            // construction.
            ServiceInstallerAttribute attr = xapi.get_attribute<ServiceInstallerAttribute>(this.GetType(), true);
            if (attr == null)
                throw new Exception("missing attribute on installer.");

            ServiceInstaller si = new ServiceInstaller();
            si.StartType = ServiceStartMode.Automatic;
            si.ServiceName = attr.ServiceName;
            si.DisplayName = attr.DisplayName;
            si.Description = attr.Description;
            // The hooks run after the defaults are set, so a subclass can override any of them
            // before the installer is added.
            SetServiceProperty(si);
            Installers.Add(si);

            ServiceProcessInstaller pi = new ServiceProcessInstaller();
            pi.Account = ServiceAccount.LocalSystem;
            SetProcessProperty(pi);
            Installers.Add(pi);
        }

        protected virtual void SetServiceProperty(ServiceInstaller si)
        {
        }

        protected virtual void SetProcessProperty(ServiceProcessInstaller pi)
        {
        }
    }

    public abstract class service : ServiceBase
    {
        /// <summary>
        /// Set from the attribute inside the base constructor, so an override's setter runs before
        /// the subclass constructor body.
        /// </summary>
        protected virtual int ListenPort { get; set; }

        public service()
        {
            ServiceAttribute attr = xapi.get_attribute<ServiceAttribute>(this.GetType(), true);
            if (attr == null)
                throw new Exception("missing attribute on service.");
            this.ServiceName = attr.ServiceName;
            this.ListenPort = attr.ListenPort;
        }
    }

    /// <summary>
    /// Each T instance is created by the listener, which is why T needs a parameterless
    /// constructor.
    /// </summary>
    public abstract class service<T> : service where T : tcps, new()
    {
        private tcpslistener<T> _listener;

        protected override void OnStart(string[] args)
        {
            _start();
        }

        protected override void OnStop()
        {
            _stop();
        }

        /// <summary>
        /// OnInit runs before listening, so setup is complete before any connection arrives.
        /// </summary>
        private void _start()
        {
            OnInit();

            _listener = new tcpslistener<T>();
            _listener.Start(ListenPort);
        }

        /// <summary>
        /// Assumes _start has run. OnExit runs only after the listener has stopped.
        /// </summary>
        private void _stop()
        {
            _listener.Stop();

            OnExit();
        }

        protected virtual void OnInit()
        {

        }

        protected virtual void OnExit()
        {

        }
    }
}
