/*
 * Serializable weight table that JsonUtility writes through its public fields. OS is the platform
 * name, and each DistributionRatio pairs an adapter's type name with its integer weight.
 */
using System;
using System.Collections.Generic;

namespace Game.Scripts.Ads
{
    [Serializable]
    public class DistributionConfig
    {
        public string OS;
        public List<DistributionRatio> Networks;

        public DistributionConfig(string os, List<DistributionRatio> networks)
        {
            OS = os;
            Networks = networks;
        }
    }

    [Serializable]
    public class DistributionRatio
    {
        public string Network;
        /// <summary>
        /// A relative weight, not a share of 100: the draw compares it against the sum of all
        /// weights.
        /// </summary>
        public int Percentage;

        public DistributionRatio(string network, int percentage)
        {
            Network = network;
            Percentage = percentage;
        }
    }
}
