// Stand-in for HutongGames.PlayMaker.FsmStateAction, FsmEvent and ActionCategoryAttribute (PlayMaker): the action base the game's actions derive from.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category) { Category = category; }
        public string Category { get; }
    }

    public class FsmEvent
    {
        public static readonly FsmEvent Finished = new FsmEvent("FINISHED");

        public FsmEvent(string name) { Name = name; }
        public string Name { get; set; }
        public override string ToString() => Name;
    }

    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; internal set; }
        public FsmState State { get; internal set; }
        public GameObject Owner => Fsm != null ? Fsm.GameObject : null;
        public bool Finished { get; internal set; }
        public bool Enabled { get; set; } = true;

        public virtual void Reset() { }
        public virtual void Awake() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnExit() { }

        public void Finish()
        {
            Finished = true;
            if (Fsm != null) Fsm.CheckFinished(State);
        }
    }
}
