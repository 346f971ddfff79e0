// Stand-in for HutongGames.PlayMaker.Fsm, FsmState, FsmTransition and PlayMakerFSM (PlayMaker): a state machine that runs its states' actions each frame and follows event transitions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FsmTransition
    {
        public FsmTransition(FsmEvent fsmEvent, string toState) { FsmEvent = fsmEvent; ToState = toState; }
        public FsmEvent FsmEvent { get; }
        public string EventName => FsmEvent.Name;
        public string ToState { get; }
    }

    public class FsmState
    {
        public FsmState(string name, params FsmStateAction[] actions) { Name = name; Actions = actions ?? new FsmStateAction[0]; }
        public string Name { get; }
        public FsmStateAction[] Actions { get; }
        public List<FsmTransition> Transitions { get; } = new List<FsmTransition>();
        public Fsm Fsm { get; internal set; }
    }

    public class Fsm
    {
        readonly List<FsmState> m_states = new List<FsmState>();
        bool m_initialized;

        public string Name { get; set; } = "FSM";
        public string StartState { get; set; }
        public MonoBehaviour Owner { get; private set; }
        public GameObject GameObject => Owner != null ? Owner.gameObject : null;
        public FsmState ActiveState { get; private set; }
        public string ActiveStateName => ActiveState != null ? ActiveState.Name : "";
        public FsmState[] States => m_states.ToArray();

        public FsmState AddState(string name, params FsmStateAction[] actions)
        {
            var s = new FsmState(name, actions) { Fsm = this };
            m_states.Add(s);
            if (StartState == null) StartState = name;
            return s;
        }

        public void AddTransition(string fromState, FsmEvent fsmEvent, string toState) => GetState(fromState).Transitions.Add(new FsmTransition(fsmEvent, toState));

        public FsmState GetState(string name) => m_states.Find(s => s.Name == name);

        public void Init(MonoBehaviour owner)
        {
            if (m_initialized) return;
            m_initialized = true;
            Owner = owner;
            foreach (var s in m_states)
                foreach (var a in s.Actions) { a.Fsm = this; a.State = s; a.Awake(); }
        }

        public void Start()
        {
            var s = GetState(StartState);
            if (s != null) SwitchState(s);
        }

        public void Update()
        {
            var s = ActiveState;
            if (s == null) return;
            foreach (var a in s.Actions)
            {
                if (a.Finished || !a.Enabled) continue;
                a.OnUpdate();
                if (ActiveState != s) return;
            }
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent == null || ActiveState == null) return;
            // Only the active state's own transitions are searched. This stub has no global
            // transitions, unlike PlayMaker, which also checks them, so an event with no matching
            // transition in the active state is dropped.
            var tr = ActiveState.Transitions.Find(t => t.EventName == fsmEvent.Name);
            if (tr == null) return;
            var to = GetState(tr.ToState);
            if (to != null) SwitchState(to);
        }

        public void Event(string fsmEventName) => Event(new FsmEvent(fsmEventName));

        internal void CheckFinished(FsmState s)
        {
            if (ActiveState != s) return;
            foreach (var a in s.Actions) if (a.Enabled && !a.Finished) return;
            Event(FsmEvent.Finished);
        }

        void SwitchState(FsmState to)
        {
            var from = ActiveState;
            if (from != null) foreach (var a in from.Actions) if (a.Enabled) a.OnExit();
            ActiveState = to;
            foreach (var a in to.Actions) a.Finished = false;
            foreach (var a in to.Actions)
            {
                if (!a.Enabled) continue;
                a.OnEnter();
                if (ActiveState != to) return;
            }
        }
    }
}

public class PlayMakerFSM : MonoBehaviour
{
    public HutongGames.PlayMaker.Fsm Fsm { get; set; } = new HutongGames.PlayMaker.Fsm();
    public string FsmName { get => Fsm.Name; set => Fsm.Name = value; }
    public string ActiveStateName => Fsm.ActiveStateName;

    public void SendEvent(string eventName) => Fsm.Event(eventName);

    void Start()
    {
        Fsm.Init(this);
        Fsm.Start();
    }

    void Update() { Fsm.Update(); }
}
