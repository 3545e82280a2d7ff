/*
 * Holds a low and a high double. A Range built with an owning analog subsystem passes each Low or
 * High write on to that subsystem's MinVoltage or MaxVoltage, while a Range from the public
 * constructor has no owner.
 */
using System;

namespace OpenLayers.Base
{
    public class Range
    {
        internal AnalogSubsystem owner;
        private double mdLow;
        private double mdHigh;

        public Range(double low, double high)
        {
            mdLow = low;
            mdHigh = high;
            owner = null;
        }

        internal Range(AnalogSubsystem analogSubsystem, double low, double high)
        {
            this.mdLow = low;
            this.mdHigh = high;
            this.owner = analogSubsystem;
        }

        public double Low
        {
            get
            {
                return mdLow;
            }

            set
            {
                // The owner is updated first, so if its setter throws, mdLow keeps its old value.
                if (owner != null)
                    owner.MinVoltage = value;
                mdLow = value;
            }
        }
        public double High
        {
            get
            {
                return mdHigh;
            }

            set
            {
                if (owner != null)
                    owner.MaxVoltage = value;
                mdHigh = value;
            }
        }
    }
}
