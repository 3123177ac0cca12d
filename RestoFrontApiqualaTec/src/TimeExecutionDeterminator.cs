/*
 * Wraps an executor and logs how long each call took, in milliseconds.
 */
using Resto.Front.Api.qualaTec.mono.utils;
using System;

namespace Resto.Front.Api.qualaTec
{
    public class TimeExecutionDeterminator<Req, Resp>
    {
        private readonly ExecutorI<Req, Resp> executor;

        public TimeExecutionDeterminator(ExecutorI<Req, Resp> executor)
        {
            this.executor = executor;
        }

        public Resp call(Req obj)
        {
            // The wall-clock local time is taken before the call, so clock adjustments during the
            // call distort the measured duration.
            DateTime operationStart = DateTime.Now;
            try
            {
                return executor.Invoke(obj);
            }
            finally
            {
                TimeSpan operationDuration = DateTime.Now - operationStart;
                DalrarelLogger.Info("Operation duration: " + operationDuration.TotalMilliseconds);
            }
        }
    }

}
