/*
 * Tracks whether a page is active and how long it stays active, and reports that time as an
 * analytics event. ActiveChanged drives both: it first starts or stops the timer through
 * TriggerActivatedEvents, then updates Active. Active notifies OnActiveChanged subscribers through
 * DoPropertyEvent only when its value really changes. The start time lives in dateActivated, where
 * DateTime.MinValue means no timer is running.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Analytics;
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QModelPage : QModelGroup, IQModelPage
    {
        private Action ActiveChangedAction;
        private bool active;
        private DateTime dateActivated { get; set; }
        /// <summary>
        /// Seconds since the last activation, or 0 when none is recorded; a page activated 12.5 s
        /// ago yields 12.5.
        /// </summary>
        private double TimeOnPage
        {
            get
            {
                if (dateActivated != DateTime.MinValue)
                {
                    return (DateTime.UtcNow - dateActivated).TotalSeconds;
                }
                return 0.0;
            }
        }
        public event QValueChangedHandler<bool> OnActiveChanged;

        [QScriptable]
        public int PageNumber { get; set; }

        [QScriptable]
        public bool Active
        {
            get
            {
                return active;
            }
            private set
            {
                // Setting the same state again raises no event, so subscribers see only real
                // transitions.
                if (value != this.active)
                {
                    this.active = value;
                    if (this.OnActiveChanged != null)
                    {
                        this.DoPropertyEvent(this.ActiveChangedAction, null, "Active");
                    }
                }
            }
        }

        public void ActiveChanged(bool active)
        {
            // Activating passes false, which restarts the clock; deactivating passes true, which
            // reports the elapsed time and stops the clock.
            TriggerActivatedEvents(!active);
            Active = active;
        }

        public void TriggerActivatedEvents(bool triggerEvents)
        {
            if (triggerEvents)
            {
                double secondsInView = TimeOnPage;
                // Views shorter than Epsilon (0.01 s) enqueue nothing, and neither does a
                // deactivation with no prior activation, whose time is 0.
                if (secondsInView > Epsilon)
                {
                    Core.QContext.AnalyticsManager.Enqueue(new QClientAnalyticsEvent
                    {
                        ModuleId = Parent?.ID,
                        ViewName = QAnalyticsEventView.Module.ToString(),
                        Action = QAnalyticsEventAction.TimeElapsed.ToString(),
                        Entity = QAnalyticsEventEntity.Page.ToString(),
                        Value = new QPageTimeElapsed(PageNumber, secondsInView).ToString()
                    });
                }
                // Resetting to MinValue makes a repeated deactivation report nothing.
                dateActivated = DateTime.MinValue;
            }
            else
            {
                dateActivated = DateTime.UtcNow;
            }
        }

        #region Non-Public

        private double Epsilon = 0.01;

        public QModelPage(IQModelDocument document)
            : base(document)
        {
            this.active = false;
            this.ActiveChangedAction = new Action(() =>
            {
                if (this.OnActiveChanged != null)
                    this.OnActiveChanged(this.active);
            });
        }

        #endregion
    }
}
