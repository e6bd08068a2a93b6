/*
 * Runs the survival play state. On entry it subscribes to player exit, player death and restart
 * events, raises PlayStarted and LightsOn, and arms a random quake timer. Update counts the timer
 * down, raising CaveQuake and re-arming it whenever it expires, then turns whichever flag a
 * handler has set into a transition to GameState_ExitSurvival. On exit it raises LightsOff and
 * PlayEnded before removing its subscriptions.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;

namespace CaveIn
{
  public class GameState_Survival : GameState
  {
    //--------------------------------------------------------------------------------
    private bool bPlayerExit = false;
    /// <summary>
    /// These flags are set only by the event handlers and read on the next Update, where any one of
    /// them ends the state.
    /// </summary>
    private bool bPlayerDeath = false;
    private bool bRestartReq = false;
    /// <summary>
    /// Seconds remaining until the next CaveQuake event.
    /// </summary>
    private float fQuakeTimer = 0f;
    //--------------------------------------------------------------------------------

    //--------------------------------------------------------------------------------
    public GameState_Survival() : base() 
    { 
    }
    //--------------------------------------------------------------------------------
    ~GameState_Survival() 
    { 
    }

    //--------------------------------------------------------------------------------
    public override void EnterState(GameState lastState)
    {
      bPlayerExit = false;

      CaveInGame.GameData.RegisterEvent("PlayerExit", new EventHandler(OnPlayerExit));
      CaveInGame.GameData.RegisterEvent("PlayerDeath", new EventHandler(OnPlayerDeath));
      CaveInGame.GameData.RegisterEvent("RestartRequested", new EventHandler(OnRestartRequest));       

      CaveInGame.GameData.Event(new Event("PlayStarted"));
      CaveInGame.GameData.Event(new Event("LightsOn"));

      ResetQuakeTimer();
    }

    //--------------------------------------------------------------------------------
    public override void ExitState(GameState nextState)
    {
      CaveInGame.GameData.Event(new Event("LightsOff"));
      // PlayEnded is raised here; Behavior_MinerKick listens for it to switch the miner into its
      // end-of-play behavior.
      CaveInGame.GameData.Event(new Event("PlayEnded"));

      CaveInGame.GameData.UnregisterEvent("PlayerExit", new EventHandler(OnPlayerExit));
      CaveInGame.GameData.UnregisterEvent("PlayerDeath", new EventHandler(OnPlayerDeath));
      CaveInGame.GameData.UnregisterEvent("RestartRequested", new EventHandler(OnRestartRequest));
    }

    //--------------------------------------------------------------------------------
    private void ResetQuakeTimer()
    {
      // NextDouble returns a value in [0, 1), so the delay falls in [5, 15) seconds; a draw of 0.5
      // gives 10.
      fQuakeTimer = 5f + 10f * (float)CaveInGame.GameData.Random.NextDouble();
    }

    //--------------------------------------------------------------------------------
    private void OnPlayerExit(Event e)
    {
      bPlayerExit = true;
    }

    //--------------------------------------------------------------------------------
    private void OnPlayerDeath(Event e)
    {
      bPlayerDeath = true;
    }

    //--------------------------------------------------------------------------------
    private void OnRestartRequest(Event e)
    {
      bRestartReq = true;
    }

    //--------------------------------------------------------------------------------
    public override GameState Update(TimeSpan time, TimeSpan elapsedTime)
    {
      // At most one quake fires per frame, however far below zero the timer went, and the next
      // delay is drawn fresh rather than carried over.
      fQuakeTimer -= (float)elapsedTime.TotalSeconds;

      if (fQuakeTimer < 0f)
      {
        CaveInGame.GameData.Event(new Event("CaveQuake"));
        ResetQuakeTimer();
      }

      // The flags are checked in this order, so exit beats death and death beats restart when
      // several are set in one frame. Returning null keeps the current state.
      if (bPlayerExit)
      {
        return new GameState_ExitSurvival( GameState_ExitSurvival.ExitReason.Exit);
      }
      
      if (bPlayerDeath)
      {
        return new GameState_ExitSurvival( GameState_ExitSurvival.ExitReason.Death);
      }

      if (bRestartReq)
      {
        return new GameState_ExitSurvival( GameState_ExitSurvival.ExitReason.Restart);
      }
      return null;
    }
  }
}
