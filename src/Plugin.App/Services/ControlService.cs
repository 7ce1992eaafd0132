/*
 * Turns the control client's status reply into a point status tuple and passes boost, pause and
 * the commands that undo them straight to the same client. GetStatus checks in this order: a
 * non-OK reply or any exception gives Unconfigured, a positive pause comes before a positive
 * boost, and everything else is Normal. Only the boosted result carries a ratio.
 */
using System;
using System.Net;
using Clients.EvoKitchen.Interfaces;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Serilog;

namespace Plugin.App.Services
{
    public sealed class ControlService : IControlService
    {
        private readonly IControlClient _controlClient;
        private readonly ILogger _logger;
        
        public ControlService(IControlClient controlClient, ILogger logger)
        {
            _controlClient = controlClient;
            _logger = logger;
        }
        /// <summary>
        /// For example, PausedFor 10 with BoostedFor 5 yields (Stopped, 10, 0), because the pause
        /// check runs first.
        /// </summary>
        public (PointStatus Status, int Time, float Ratio) GetStatus()
        {
            try
            {
                var response = _controlClient.GetStatus();
            
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return (PointStatus.Unconfigured, 0, 0);
                }
            
                // A null Data makes this comparison and the boost check both false.
                if (response.Data?.PausedFor > 0)
                {
                    _logger.Information("Point status: stop for {minutes} min.", response.Data.PausedFor);
                    return (PointStatus.Stopped, response.Data.PausedFor, 0);
                }
                if (response.Data?.BoostedFor > 0)
                {
                    _logger.Information("Point status: boost for {minutes} min.", response.Data.BoostedFor);
                    return (PointStatus.Boosted, response.Data.BoostedFor, response.Data.BoostRatio);
                }
                // When Data is null, dereferencing it here throws, and the catch returns
                // Unconfigured rather than Normal.
                _logger.Information("Point status: normal", response.Data!.BoostedFor);
                return (PointStatus.Normal, 0, 0);
            }
            catch (Exception ex)
            {
                // The error is logged at Information level and swallowed, so callers of GetStatus
                // get no exception.
                _logger.Information(ex, "Failed to get point status: {ErrorMessage}", ex.Message);
                return (PointStatus.Unconfigured, 0, 0);
            }
        }

        /// <summary>
        /// These commands are not validated or wrapped, so client exceptions reach the caller,
        /// unlike in GetStatus.
        /// </summary>
        public void SetBoost(int minutes, float ratio)
        {
            _controlClient.Boost(minutes, ratio);
        }

        public void SetUnBoost()
        {
            _controlClient.UnBoost();
        }

        public void SetPause(int minutes)
        {
            _controlClient.Pause(minutes);
        }

        public void SetResume()
        {
            _controlClient.Resume();
        }
    }
}
