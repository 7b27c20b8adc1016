/************************************************************************************

   SBStateMachine.cs

   Description: State Machine.

 ************************************************************************************/
using System.Collections.Generic;

/************************************************************************************

   SBState

 ************************************************************************************/
public abstract class SBState
{
    private bool m_immediate;	/// <summary> Should this state be immediate</summary>
    /// <returns> return true if it should</returns>
    public bool Immediate
    {
        get { return m_immediate; }
    }

    /// <summary> Called when this state is pushed on to the stack.</summary>
    public virtual void Push() { }

    /// <summary> Called when this state is removed from the stack.</summary>
    public virtual void Pop() { }

    /// <summary> We need to tick it</summary>
    public virtual void Tick() { }
}

/************************************************************************************

   StateMachine
   
   This is a state machine which operates on an array of SBStates.

   It is a stack-based state machine, with immediate and delayed states.

 ************************************************************************************/
public class SBStateMachine
{
    private List<SBState> m_stack;
    private bool m_stateDidNotFinishExecution;
    /// <summary>
    /// Counts pushes minus pops since the last ClearCounter, so it can go negative. Insert does not
    /// change it.
    /// </summary>
    private int m_counter;

    /// <summary> Constructor allocates the state stack.</summary>
    public SBStateMachine()
    {
        m_stack = new List<SBState>();
        m_counter = 0;
    }

    /// <summary> Destructor lets all the states be popped before going away gracefully.</summary>
    ~SBStateMachine()
    {
        Delete();
    }

    public void Delete()
    {
        // Pop everything so each has their pop() called.
        while (m_stack.Count > 0)
        {
            Pop();
        }
    }

    /************************************************************************************

       Stack Manipulators

     ************************************************************************************/

    /// <summary> Push a state onto the stack.</summary>
    public void Push(SBState state)
    {
        // Index 0 is the top of the stack.
        m_stack.Insert(0, state);
        state.Push();
        m_counter++;
    }

    public void PushSingle(SBState state)
    {
        // If the top state already has the same type, the new state is dropped and its Push is
        // never called.
        if (m_stack.Count == 0 || state.GetType() != m_stack[0].GetType())
        {
            m_stack.Insert(0, state);
            state.Push();
            m_counter++;
        }
    }
    /// <summary> Pop a state off the stack.</summary>
    public void Pop()
    {
        DebugUtils.Assert(m_stack.Count > 0, "Can't pop from an empty stack");
        // The state's Pop runs while it is still on the stack, before it is removed.
        m_stack[0].Pop();
        m_stack.RemoveAt(0);
        m_counter--;
    }

    /// <summary> Manually insert a state on the stack.</summary>
    public void Insert(int location, SBState state)
    {
        m_stack.Insert(location, state);
        state.Push();
    }

    /************************************************************************************

       The state machine itself

     ************************************************************************************/

    /// <summary> Processes the state stack making sure execution passes to each state
    /// in its stack.</summary>
    /// <remarks> This will allow all immediate states on the stack to be processed.</remarks>

    public void Tick()
    {
        if (m_stack.Count == 0)
        {
            return;
        }

        // The top state always ticks at least once. Ticking carries on to the next top only if
        // that state is Immediate and the previous tick did not call StateDidNotFinishExecution.
        do
        {
            m_stateDidNotFinishExecution = false;

            m_stack[0].Tick();
        } while (m_stack.Count > 0 && m_stack[0].Immediate && !m_stateDidNotFinishExecution);
    }

    public void ClearCounter()
    {
        m_counter = 0;
    }
    public int GetCounter()
    {
        return m_counter;
    }
    /// <summary> Let the state machine know that the user didn't get a chance to process
    /// the states.</summary>
    /// <remarks> User-level state code uses this to tell the state machine if it shouldn't
    /// process any more states.</remarks>
    public void StateDidNotFinishExecution()
    {
        m_stateDidNotFinishExecution = true;
    }

    protected void LogDebug(string debugString)
    {

    }

}
