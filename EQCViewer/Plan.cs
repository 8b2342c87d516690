using System;

namespace EQCViewer
{
    /// <summary>
    /// Contract plan: how many days of events can be played back, and whether the plan is live only.
    /// </summary>
    public class Plan
    {
        public Plan()
        {
            this.name = String.Empty;
            this.playDays = 0;
            this.isLivePlan = false;
        }

        public Plan(String name, int playDays, Boolean isLivePlan)
        {
            this.name = name;
            this.playDays = playDays;
            this.isLivePlan = isLivePlan;
        }

        public String name { set; get; }
        public int playDays { set; get; }
        public Boolean isLivePlan { set; get; }
    }
}
