/*
 * Queries and controls Windows services by name through ServiceController. Each call opens a
 * controller for the named service, acts on it, waits up to a timeout for the target state, then
 * reports success by reading the final status. Errors, including a timed-out wait or an unknown
 * service name, are logged and turned into a false result, or into Stopped for a status query.
 */
using System;
using System.ServiceProcess;
using log4net;

namespace Ixtelin.WelmeVia
{
	public class ServicesHelper : IServicesHelper
	{
        /// <summary>
        /// Timeout used by the overloads that take none, in milliseconds (5 seconds).
        /// </summary>
        private const int DefaultTimeOut = 5000;

        private readonly ILog logger;

        /// <summary>
        /// The logger is used without a null check in every catch block, so it must not be null.
        /// </summary>
        public ServicesHelper(ILog logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Any failure, such as a service that does not exist, returns Stopped, so a stopped
        /// service and a missing one look the same here; IsServiceInstalled tells them apart.
        /// </summary>
        public ServiceControllerStatus GetServiceStatus(string serviceName)
        {
            ServiceControllerStatus result;
            try
            {
                using var serviceController = new ServiceController(serviceName);
                result = serviceController.Status;
            }
            catch (Exception e)
            {
                result = ServiceControllerStatus.Stopped;
                logger.ErrorFormat("Error getting service status {0}: {1}", serviceName, e.Message);
            }
            return result;
        }

        public bool IsServiceInstalled(string serviceName)
        {
            bool result;
            try
            {
                using var serviceController = new ServiceController(serviceName);
                // Reading Status is the probe: it throws for a name with no installed service, and
                // the value itself is not needed.
                var status = serviceController.Status;
                result = true;
            }
            catch (Exception e)
            {
                result = false;
                logger.ErrorFormat("Service is not installed {0}: {1}", serviceName, e.Message);
            }
            return result;
        }

        public bool PauseService(string serviceName)
        {
            return PauseService(serviceName, DefaultTimeOut);
        }
        
        public bool PauseService(string serviceName, int timeoutMilliSec)
        {
            bool success = false;

            var span = TimeSpan.FromMilliseconds(timeoutMilliSec);

            try
            {
                using var service = new ServiceController(serviceName);
                // A service that does not accept pause is not asked to pause; the result is then
                // true only if it already reports Paused.
                if (service.CanPauseAndContinue)
                {
                    service.Pause();
                    // WaitForStatus throws if the state is not reached within the timeout, and the
                    // catch turns that into false.
                    service.WaitForStatus(ServiceControllerStatus.Paused, span);
                }
                success = service.Status == ServiceControllerStatus.Paused;
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Error pausing service {0}: {1}", serviceName, e.Message);
            }

            return success;
        }

        public bool RestartService(string serviceName)
        {
            return RestartService(serviceName, DefaultTimeOut);
        }

        public bool RestartService(string serviceName, int timeoutMilliSec)
        {
            bool success = false;

            var span = TimeSpan.FromMilliseconds(timeoutMilliSec);

            try
            {
                using var service = new ServiceController(serviceName);
                // A service that cannot be stopped, such as one already stopped, skips the stop
                // step, but Start is still called; if that service is still running, the call
                // throws and the result is false. Stop and start each get the full timeout, so the
                // total wait can reach twice its value.
                if (service.CanStop)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, span);
                }
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, span);
                success = service.Status == ServiceControllerStatus.Running;
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Error restarting service {0}: {1}", serviceName, e.Message);
            }

            return success;
        }

        public bool StartService(string serviceName)
        {
            return StartService(serviceName, DefaultTimeOut);
        }

        public bool StartService(string serviceName, int timeoutMilliSec)
        {
            bool success = false;

            var span = TimeSpan.FromMilliseconds(timeoutMilliSec);

            try
            {
                using var service = new ServiceController(serviceName);
                // A service that is already running is left alone and counts as success.
                if (service.Status != ServiceControllerStatus.Running)
                {
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, span);
                }
                success = service.Status == ServiceControllerStatus.Running;
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Error starting service {0}: {1}", serviceName, e.Message);
            }

            return success;
        }

        public bool StopService(string serviceName)
        {
            return StopService(serviceName, DefaultTimeOut);
        }

        public bool StopService(string serviceName, int timeoutMilliSec)
        {
            bool success = false;

            var span = TimeSpan.FromMilliseconds(timeoutMilliSec);

            try
            {
                using var service = new ServiceController(serviceName);
                // When CanStop is false, nothing is sent, and success only reflects whether the
                // service already reports Stopped.
                if (service.CanStop)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, span);
                }
                success = service.Status == ServiceControllerStatus.Stopped;
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Error stopping service {0}: {1}", serviceName, e.Message);
            }

            return success;
        }
    }
}
