/*
 * Wraps a queue of KinesisDataItem entries that SendDataAsync uploads as one batch.
 */
using System.Collections.Generic;

namespace Ixtelin.WelmeVia
{
    public class KinesisCrossPromData
    {
        public Queue<KinesisDataItem> DataItems { get; set; }

        public KinesisCrossPromData()
        {
            DataItems = new Queue<KinesisDataItem>();
        }
    }
}
