/*
 * Raises OnTrue or OnFalse from an Ink variable that must hold a bool; any other value makes the
 * cast throw.
 */
using UnityEngine;
using UnityEngine.Events;

public class InkVariableListenerBoolean : InkVariableListener
{
   public UnityEvent OnTrue;
   public UnityEvent OnFalse;

   protected override void Evaluate(string varName, object value)
   {
      if ((bool) value)
      {
         OnTrue?.Invoke();
      }
      else
      {
         OnFalse?.Invoke();
      }
   }
}
