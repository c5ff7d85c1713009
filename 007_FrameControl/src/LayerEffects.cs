using System;
using System.Drawing;

namespace FrameControl
{
    /// <summary>
    /// Base Effect, default return is just a flat screen
    /// </summary>
    public class LayerEffects
    {
        protected String sEffectName;
        protected Bitmap bmSource;
        protected int iSourceX;
        protected int iSourceY;
        protected int iCanvasWidth;
        protected int iCanvasHeight;
        protected Boolean bAnimationDone;
        protected Boolean bMoreFrames;

        /** For Radar Effecgts **/
        protected Double dTheta;
        protected Double dRadius;

        //Always got's to pre-allocate your objects
        protected Bitmap bmWorking;
        protected object[] oReturn;

        protected LayerEffects()
        {
            bAnimationDone = true;
            // Placeholder 1x1 bitmaps mean dispose never meets null for effects built through this
            // constructor.
            bmWorking = new Bitmap(1, 1);
            bmSource = new Bitmap(1, 1);
            
            oReturn = new object[5];
            bMoreFrames = false;
        }

        protected LayerEffects(Bitmap Source, int SourceX, int SourceY, int CanvasWidth, int CanvasHeight)
        {
            sEffectName = "Generic Effect";
            bmSource = Source;
            iSourceX = SourceX;
            iSourceY = SourceY;
            iCanvasWidth = CanvasWidth;
            iCanvasHeight = CanvasHeight;

            bAnimationDone = true;
            dTheta = 0.0f;
            dRadius = 0.0f;

            // The working copy is taken from Source, so Source must be non-null here.
            bmWorking = new Bitmap(bmSource);
            oReturn = new object[5];

            bMoreFrames = false;
        }


        /// <summary>
        /// The returned array is reused, so each call overwrites what the previous call returned.
        /// Slots are name, bitmap, X, Y and more-frames.
        /// </summary>
        public virtual object[] GetNextStep()
        {
            oReturn[0] = "Base Effect";
            oReturn[1] = bmSource;
            oReturn[2] = iSourceX;
            oReturn[3] = iSourceY;
            oReturn[4] = bMoreFrames;

            return oReturn;
        }

        /// <summary>
        /// Checks if the animation is done
        /// </summary>
        /// <returns>true if animation is done</returns>
        public Boolean IsAnimationDone()
        {
            return bAnimationDone;
        }

        /// <summary>
        /// Does base effects
        /// </summary>
        public virtual void StartAnimation()
        {
            bAnimationDone = true;
        }

        /// <summary>
        /// Disposes of all resources
        /// </summary>
        public void dispose()
        {
            if (bmSource != null)
            {
                bmSource.Dispose();
            }
            if (bmWorking != null)
            {
                bmWorking.Dispose();
            }
        }
    }


    /// <summary>
    /// something or other must keep track of this and get the next stepfrom
    /// the active effects
    /// </summary>
    public class LayerEffectsInterface
    {
        private LayerEffects[] leAllEffects;
        private int[] iLayer;
        private EditLayer[] elLayers;
        public LayerEffectsInterface()
        {
            leAllEffects = null;
        }

        /// <summary>
        /// Add A new effect to the stack
        /// </summary>
        /// <param name="leNewEffect"></param>
        /// <param name="elSelectedLayer"></param>
        public void AddEffect(LayerEffects leNewEffect, EditLayer elSelectedLayer)
        {
            if (leAllEffects != null)
            {
                int i = 0;
                // Both arrays grow by one together, keeping effect i paired with layer i.
                LayerEffects[] leTempArray = new LayerEffects[leAllEffects.Length + 1];
                EditLayer[] elTempAryLayers = new EditLayer[leAllEffects.Length + 1];
                while (i < leAllEffects.Length)
                {
                    leTempArray[i] = leAllEffects[i];
                    elTempAryLayers[i] = elLayers[i];
                    i++;
                }
                leTempArray[i] = leNewEffect;
                elTempAryLayers[i] = elSelectedLayer;

                leAllEffects = leTempArray;
                elLayers = elTempAryLayers;
            }
            else
            {
                leAllEffects = new LayerEffects[1];
                elLayers = new EditLayer[1];
                leAllEffects[0] = leNewEffect;
                elLayers[0] = elSelectedLayer;
            }
           
            
        }

        /// <summary>
        /// Remove the specified effect
        /// </summary>
        /// <param name="iEffectIndex">The index in the list of effects</param>
        public void RemoveEffect(int iEffectIndex)
        {
            int i = 0;
            int j = 0;
            // Calling this with no effects added throws, because leAllEffects is null. An index
            // outside the range drops nothing, and the last slot of the smaller array overflows.
            LayerEffects[] leTemp = new LayerEffects[leAllEffects.Length - 1];
            EditLayer[] elTempAryLayers = new EditLayer[leAllEffects.Length - 1];

            while (i < leAllEffects.Length)
            {
                if (i != iEffectIndex)
                {
                    leTemp[j] = leAllEffects[i];
                    elTempAryLayers[j] = elLayers[i];
                    i++;
                    j++;
                }
                else
                {
                    i++;
                }                
            }

            leAllEffects = leTemp;
            elLayers = elTempAryLayers;
        }

        /// <summary>
        /// Animate the slected effect
        /// </summary>
        /// <param name="iEffectIndex">The index in the list of effects</param>
        public void AnimateSelectedEffect(int iEffectIndex)
        {

        }

        public void RunAllEffects()
        {

        }

        /// <summary>
        /// Gets the list of effects of enumeration
        /// </summary>
        /// <returns>The string array of effects</returns>
        public string[] GetEffectsEnumeration()
        {
            string[] retVal = new string[4];

            retVal[0] = "Right to Left";
            retVal[1] = "Left to Right";
            retVal[2] = "Bottom to Top";
            retVal[3] = "Top to Bottom";

            return retVal;
        }
    }
}
