/*
 * Runs a WCF service inside a Windows service, opening its host in OnStart and closing it in
 * OnStop. The two methods share the host field, and each writes timestamped lines to a log file
 * that it opens and closes within the call.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.ServiceModel;

namespace WCFServiceSampleWindowsServiceHost
{
    public partial class Service1 : ServiceBase
    {
        ServiceHost host;
        FileStream fs;
        StreamWriter m_streamWriter;
        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // OpenOrCreate with write access starts at position 0, so the later Seek to the end is
            // what makes writes append instead of overwriting earlier entries.
            fs = new FileStream(@"c:\temp\WCFLog.txt", FileMode.OpenOrCreate, FileAccess.Write);
            m_streamWriter = new StreamWriter(fs);
            try
            {
                // A host left from an earlier start is closed before being replaced.
                if (host != null)
                    host.Close();

                // No base addresses are passed, so endpoints come from the application
                // configuration.
                host = new ServiceHost(typeof(WCFServiceSample.Service1));
                host.Open();
                m_streamWriter.BaseStream.Seek(0, SeekOrigin.End);
                m_streamWriter.WriteLine(DateTime.Now + " WCF: Host open successfully \n");
                m_streamWriter.WriteLine(DateTime.Now + " WCF: Service Started successfully \n");
            }
            catch (Exception e)
            {
                m_streamWriter.BaseStream.Seek(0, SeekOrigin.End);
                m_streamWriter.WriteLine(DateTime.Now + " WCF: Error in opening Host : " + e.Message + "\n");
                // Clearing the field makes OnStop skip closing a host that failed to open.
                if (host != null)
                    host = null;
            }
            finally
            {
                // Runs on success and on error, so the log file is never left open between calls.
                m_streamWriter.Flush();
                m_streamWriter.Close();
                m_streamWriter = null;
                fs.Close();
                fs = null;
            }
        }

        protected override void OnStop()
        {
            fs = new FileStream(@"c:\temp\WCFLog.txt", FileMode.OpenOrCreate, FileAccess.Write);
            m_streamWriter = new StreamWriter(fs);
            try
            {
                // When no host is open, nothing is written to the log.
                if (host != null)
                {
                    host.Close();
                    host = null;
                    m_streamWriter.BaseStream.Seek(0, SeekOrigin.End);
                    m_streamWriter.WriteLine(DateTime.Now + " WCF: Host close successfully \n");
                    m_streamWriter.WriteLine(DateTime.Now + " WCF: Stopped successfully \n");
                }
            }
            catch (Exception e)
            {
                m_streamWriter.BaseStream.Seek(0, SeekOrigin.End);
                m_streamWriter.WriteLine(DateTime.Now + " WCF: Error in closing Host : " + e.Message + "\n");
            }
            finally
            {
                m_streamWriter.Flush();
                m_streamWriter.Close();
                m_streamWriter = null;
                fs.Close();
                fs = null;
            }
        }
    }
}
