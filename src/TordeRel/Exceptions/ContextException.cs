/*
 * Exception that can carry a Unity object alongside its message. context stays null when the
 * message-only constructor is used.
 */
using System;
using UnityEngine;

namespace TordeRel.Exceptions
{
  public class ContextException : Exception
  {
    public readonly UnityEngine.Object context;

    public ContextException(string message)
      : base(message)
    {
    }

    public ContextException(string message, UnityEngine.Object context) : base(message)
    {
      this.context = context;
    }

    public ContextException(string message, UnityEngine.Object context, Exception innerException) : base(message, innerException)
    {
      this.context = context;
    }
  }
}
