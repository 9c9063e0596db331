/*
 * Exception type with the three standard constructors; IsServiceProblem returns false whatever
 * message or inner exception it holds.
 */
using System;

namespace SolteLor
{
  class MCSGoogleConnectionException : Exception
  {
    public MCSGoogleConnectionException()
    {
    }

    public MCSGoogleConnectionException(String message)
      : base(message)
    {
    }

    public MCSGoogleConnectionException(String message, Exception inner)
      : base(message, inner)
    {
    }

    public Boolean IsServiceProblem()
    {
      return false;
    }
  }
}
