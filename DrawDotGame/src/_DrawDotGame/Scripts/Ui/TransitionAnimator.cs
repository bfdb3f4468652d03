/*
 * Hooks scene loading to a fade canvas. Before each load it runs a 0.5-second FadeIn, during the
 * load step it waits 0.1 seconds, and after loading it runs a 0.5-second FadeOut.
 */
using System;
using AlriLin.DI;
using AlriLin.Hook;
using AlriLin.Procedure.Scene;
using AlriLin.URP.Transition;
using UniRx;
using UnityEngine;

namespace _DrawDotGame.Scripts.Ui
{
    public class TransitionAnimator : MonoBehaviour, IManagerHook
    {
        public void Hook(object manager)
        {
            // The manager passed in must be a SceneFlow; any other type makes this cast throw.
            var sceneFlow = (SceneFlow) manager;
            var transition = this.GetManager<Transition>();
            var transitioner = transition.Open("FadeCanvas");
            
            sceneFlow.NavigationService.SceneLoadingSequence.Before.Recieve(_ => 
                transitioner.FadeIn(0.5f).AsUnitObservable());
            sceneFlow.NavigationService.SceneLoadingSequence.After.Recieve(_ => 
                transitioner.FadeOut(0.5f).AsUnitObservable());
            
            sceneFlow.NavigationService.SceneLoadingSequence.Do.Recieve(unit =>
                Observable.Timer(TimeSpan.FromSeconds(0.1f)).AsUnitObservable()
            );
        }
    }
}
