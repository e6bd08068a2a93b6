/*
 * Minimal state machine: Update returns the next state, or null to stay put, and EnterState and
 * ExitState bracket each switch. Starting a level loads the map and moves on to GameState_Level
 * after three seconds. Game over raises the global flag and stays.
 */
using System;

namespace CaveIn
{
public class GameState
{
    public GameState()
    {
    }
    ~GameState()
    {
    }
    public virtual void EnterState( GameState lastState )
    {
    }
    public virtual void ExitState( GameState nextState )
    {
    }
    /// <summary>
    /// Null means remain in this state.
    /// </summary>
    public virtual GameState Update( TimeSpan time, TimeSpan elapsedTime )
    {
        return null;
    }
}
public class GameState_StartLevel : GameState
{
    float   fTimer;

    public GameState_StartLevel()
    {
    }
    ~GameState_StartLevel()
    {
    }
    public override void EnterState( GameState lastState )
    {
        fTimer = 3f;
        CaveInGame.GameData.LoadMap();
    }
    public override void ExitState( GameState nextState )
    {
    }
    public override GameState Update( TimeSpan time, TimeSpan elapsedTime )
    {
        // Counts down from the 3 seconds set in EnterState.
        fTimer -= (float)elapsedTime.TotalSeconds;
        if ( fTimer <= 0f )
        {
            return new GameState_Level();
        }
        return null;
    }
}
public class GameState_GameOver : GameState
{
    public GameState_GameOver()
    {
    }
    ~GameState_GameOver()
    {
    }
    public override void EnterState( GameState lastState )
    {
        CaveInGame.GameData.GameOver = true;
    }
    public override void ExitState( GameState nextState )
    {
    }
    public override GameState Update( TimeSpan time, TimeSpan elapsedTime )
    {
        return null;
    }
}
}
