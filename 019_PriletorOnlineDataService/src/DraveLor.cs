/*
 * Runs as a Windows service that hosts the AggregationManager WCF service and drives
 * FluentScheduler jobs. OnStart opens the host, hooks job-exception logging, registers jobs for
 * the database list through JobRegistrar, and adds a recurring CheckDatabaseListJob. OnStop closes
 * the host, waits for the jobs to stop, and flushes the log. Program must set Log.Logger before
 * the service runs.
 */
using FluentScheduler;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DataAccess;
using Priletor.Online.DataAccess.Configuration;
using Priletor.Online.Data.Service.Jobs;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Services;
using Serilog;
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceProcess;

namespace Priletor.Online.Data.Service
{
    public class DraveLor : ServiceBase
    {
        private ServiceHost _serviceHost = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent sets ServiceName, which must equal the installer's ServiceName for
        /// the service to be found.
        /// </summary>
        public DraveLor()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // If the host is still set from an earlier start, it is closed before a new one
            // replaces it.
            if (_serviceHost != null)
            {
                _serviceHost.Close();
            }

            _serviceHost = new ServiceHost(typeof(Services.AggregationManager));

            // If Open throws, OnStart fails before any job is scheduled.
            _serviceHost.Open();

            Log.Information("Service started.");
            // The handler is added before any job is registered, so failures in the first runs are
            // logged.
            JobManager.JobException += ex => {
                Log.Error(ex.Exception, ex.Name);
            };

            LaunchAllJobs();
        }

        /// <summary>
        /// Launch jobs for all databases
        /// </summary>
        private void LaunchAllJobs()
        {
            try
            {
                // If reading the list or registering the jobs throws, the error is logged and
                // startup continues without those jobs.
                var dbList = DatabaseInfoStorage.Instance.GetDatabaseList();
                
                JobManager.Initialize(new JobRegistrar(dbList));
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }

            // The database-list check is added even when the registration above failed.
            // NonReentrant skips a run while the previous one is still working. The interval
            // setting defaults to 1200 seconds.
            JobManager.AddJob(
                new CheckDatabaseListJob(),
                s => s.NonReentrant().ToRunEvery(Properties.Settings.Default.CheckDatabaseListJobIntervalInSeconds).Seconds()
            );
        }

        protected override void OnStop()
        {
            if (_serviceHost != null)
            {
                _serviceHost.Close();
                // Nulling the field lets a later OnStart build a new host without closing this one
                // again.
                _serviceHost = null;
            }

            // This blocks until running jobs finish, so the log is flushed only after their last
            // entries.
            JobManager.StopAndBlock();

            Log.Information("Service stopped.");
            Log.CloseAndFlush();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "DraveLor";
        }

    }
}
