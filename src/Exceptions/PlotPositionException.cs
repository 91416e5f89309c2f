/*
 * PlotPosition raises this when a range or row is zero or negative. It is sealed, and each
 * constructor forwards to FrsException and records its class name in ExceptionName.
 */
using System;

namespace Velviza.Frs.Database.Exceptions
{
    public sealed class PlotPositionException : FrsException
    {
        #region Constructors and Destructors

        public PlotPositionException(string message)
            : base(message)
        {
            ExceptionName = "PlotPositionException";
        }

        public PlotPositionException(string message, Exception innerException)
            : base(message, innerException)
        {
            ExceptionName = "PlotPositionException";
        }
        #endregion Constructors and Destructors
    }
}
