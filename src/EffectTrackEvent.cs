/*
 * Represents an effect firing on a track with its own lead-in and lead-out. These start from its
 * product's values and are compared against them to tell whether they were changed.
 */
using System;
using System.Xml.Serialization;

namespace LaunchPad.Core
{
    public class EffectTrackEvent : TrackEvent
    {
        private EffectTrack _effect;

        /// <summary>
        /// The default event sits at time zero with no lead-in and a three-second lead-out.
        /// </summary>
        public EffectTrackEvent() : this(TimeSpan.Zero, TimeSpan.Zero, TimeSpan.FromSeconds(3)){}

        public EffectTrackEvent(TimeSpan time, TimeSpan leadIn, TimeSpan leadOut) : base(time, leadIn, leadOut) {}

        public void Initialize(Product product)
        {
            // A null product leaves the current lead-in and lead-out unchanged.
            if (product == null) return;
            LeadIn = product.LeadIn;
            LeadOut = product.LeadOut;
        }

        [XmlIgnore]
        public bool IsOverridden
        {
            get
            {
                if (Effect.Product == null)
                    return false;

                return LeadIn != Effect.Product.LeadIn || LeadOut != Effect.Product.LeadOut;
            }
        }

        [XmlIgnore]
        public EffectTrack Effect
        {
            get 
            { 
                return _effect; 
            }
            set
            {
                if (_effect != value)
                {
                    _effect = value; 
                    OnPropertyChanged("Effect"); 
                    OnPropertyChanged("Description"); 
                }
            }
        }
    }
}
