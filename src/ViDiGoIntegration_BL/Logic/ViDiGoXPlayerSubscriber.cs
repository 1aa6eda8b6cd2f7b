/*
 * Listens for player playback status notifications and passes each one to a ViDiGoPluginBrain
 * built from the plugin manager's config provider and log. Subscribe must be called after
 * construction to start delivery.
 */
using System;
using Solrovan.Events;
using Solrovan.Sys;
using D23API.ViDiGo;
using CommonUtils.Log.Helpers;
using ViDiGoIntegrationBL.Logic.Items;

namespace ViDiGoIntegrationBL.Logic
{
  public class ViDiGoXPlayerSubscriber : IEventEndPoint, IDisposable
  {
    private IEventServerConnection _eventSubscription;
    private readonly ViDiGoPluginBrain _processor;

    public D2LogStream DebugLog { get; }

		public ViDiGoXPlayerSubscriber()
		{
			var managerObj = SolrovanEnvironment.PluginManagerImpl?.CompositeImport(typeof(IViDiGoPluginManager));
			// Without a matching plugin manager, the instance keeps no processor and no log.
			if (!(managerObj is ViDiGoPluginManager manager)) return;

			DebugLog = manager.DebugLog;
			_processor = new ViDiGoPluginBrain(manager.ConfigProvider, manager.DebugLog);
		}

		
		public void Subscribe()
    {
      // Resubscribing first disconnects the previous connection.
      if (_eventSubscription != null) Unsubscribe();

      _eventSubscription = EventManager.Connect(this, "ViDiGoPluginThread");
      _eventSubscription.Subscribe("PLAYER_PLAYBACK_STATUS", "NOTIFY", "");
    }
    
    public void Unsubscribe()
    {
      _eventSubscription?.Disconnect();
    }
    public bool OnAcceptEvent(IEvent evt)
    {
      return true;
    }
		public IEvent OnEvent(IEvent incoming)
    {
      try
      {
        // Events are ignored while the processor is disabled, and no reply event is ever returned.
        if (!_processor.IsEnabled) return null;
        _processor.OnPlayerStateChanged(incoming);
        return null;
			}
      catch (Exception ex)
      {
        // Processing errors are logged, not passed on to the event manager.
        DebugLog.Error("XPlayerSubscriber: Failed to process incoming x-player event", ex.Expand() ?? "");
			}
      return null;
    }

    public string EventEndPointName => "ViDiGoManager";

    public void Dispose()
    {
      Unsubscribe();
      _processor?.Dispose();
    }
  }

}
