/*
 * Stand-in for the game's jobs (RimWorld's Verse.AI), written for ColonistEvolution: a pawn runs a
 * job's toils in order, each toil's init action once and tick action every tick, a delay toil for
 * its number of ticks, and any fail condition that stops holding ends the job; then the pawn idles.
 * A toil's finish actions run when it is left, by the next toil or by the job's end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse.AI
{
    public enum TargetIndex { None, A, B }

    public enum JobCondition { None, Ongoing, Succeeded, Incompletable, InterruptForced, Errored }

    public enum ToilCompleteMode { Instant, Delay }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA, targetB;

        public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : ind == TargetIndex.B ? targetB : default;
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA, LocalTargetInfo targetB) =>
            new Job { def = def, targetA = targetA, targetB = targetB };
    }

    public interface IJobEndable
    {
        Pawn GetActor();
        void AddEndCondition(Func<JobCondition> newEndCondition);
    }

    public class Toil : IJobEndable
    {
        public Pawn actor;
        public Action initAction;
        public Action tickAction;
        public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
        public int defaultDuration;
        public readonly List<Func<JobCondition>> endConditions = new List<Func<JobCondition>>();
        public readonly List<Action> finishActions = new List<Action>();

        public Pawn GetActor() => actor;
        public void AddEndCondition(Func<JobCondition> newEndCondition) => endConditions.Add(newEndCondition);
        public void AddFinishAction(Action newAct) => finishActions.Add(newAct);
    }

    public static class Toils_General
    {
        public static Toil Wait(int ticks, TargetIndex face = TargetIndex.None) =>
            new Toil { defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = ticks };
    }

    public static class ToilFailConditions
    {
        /// <summary>Ends the job as incompletable once the target is gone or destroyed.</summary>
        public static T FailOnDestroyedOrNull<T>(this T f, TargetIndex ind) where T : IJobEndable
        {
            f.AddEndCondition(() =>
            {
                Thing target = f.GetActor().jobs.curJob.GetTarget(ind).Thing;
                return target == null || target.Destroyed ? JobCondition.Incompletable : JobCondition.Ongoing;
            });
            return f;
        }
    }

    public static class ToilEffects
    {
        /// <summary>The game draws a progress bar here; the stand-in has no renderer.</summary>
        public static Toil WithProgressBarToilDelay(this Toil toil, TargetIndex ind) => toil;
    }

    public abstract class JobDriver : IJobEndable
    {
        public Pawn pawn;
        public Job job;
        private List<Toil> toils;
        private int curToilIndex = -1;
        private int ticksLeftThisToil;
        private readonly List<Func<JobCondition>> globalFailConditions = new List<Func<JobCondition>>();

        public abstract bool TryMakePreToilReservations(bool errorOnFailed);

        protected abstract IEnumerable<Toil> MakeNewToils();

        public Pawn GetActor() => pawn;
        public void AddEndCondition(Func<JobCondition> newEndCondition) => globalFailConditions.Add(newEndCondition);

        private Toil CurToil => toils[curToilIndex];
        private bool Ended => pawn.jobs.curDriver != this;

        internal void Start()
        {
            toils = MakeNewToils().ToList();
            foreach (Toil toil in toils)
                toil.actor = pawn;
            ReadyForNextToil();
        }

        /// <summary>Starts the next toil, and goes on through instant toils, until a delay toil waits or the
        /// job ends.</summary>
        private void ReadyForNextToil()
        {
            while (!Ended)
            {
                FinishCurToil();
                if (++curToilIndex >= toils.Count)
                {
                    pawn.jobs.EndCurrentJob(JobCondition.Succeeded);
                    return;
                }
                if (CheckEndConditions()) return;
                CurToil.initAction?.Invoke();
                if (CurToil.defaultCompleteMode == ToilCompleteMode.Delay)
                {
                    ticksLeftThisToil = CurToil.defaultDuration;
                    return;
                }
            }
        }

        internal void DriverTick()
        {
            if (CheckEndConditions()) return;
            CurToil.tickAction?.Invoke();
            if (!Ended && --ticksLeftThisToil <= 0)
                ReadyForNextToil();
        }

        internal void FinishCurToil()
        {
            if (curToilIndex >= 0 && curToilIndex < toils.Count)
                CurToil.finishActions.ForEach(action => action());
        }

        private bool CheckEndConditions()
        {
            foreach (Func<JobCondition> condition in globalFailConditions.Concat(CurToil.endConditions))
            {
                JobCondition result = condition();
                if (result != JobCondition.Ongoing)
                {
                    pawn.jobs.EndCurrentJob(result);
                    return true;
                }
            }
            return false;
        }
    }

    public class Pawn_JobTracker
    {
        private readonly Pawn pawn;
        public Job curJob;
        public JobDriver curDriver;

        public Pawn_JobTracker(Pawn pawn) { this.pawn = pawn; }

        /// <summary>Ends the current job and starts the new one at its first toil.</summary>
        public void StartJob(Job newJob, JobCondition lastJobEndCondition = JobCondition.None)
        {
            EndCurrentJob(lastJobEndCondition);
            var driver = (JobDriver)Activator.CreateInstance(newJob.def.driverClass);
            driver.pawn = pawn;
            driver.job = newJob;
            if (!driver.TryMakePreToilReservations(true)) return;
            curJob = newJob;
            curDriver = driver;
            driver.Start();
        }

        public void EndCurrentJob(JobCondition condition)
        {
            JobDriver driver = curDriver;
            curDriver = null;
            driver?.FinishCurToil();
            curJob = null;
        }

        public void JobTrackerTick() => curDriver?.DriverTick();
    }
}

namespace Verse.AI.Group
{
    /// <summary>A group of pawns with a shared duty; the mod names the namespace and nothing in it.</summary>
    public class Lord { }
}
