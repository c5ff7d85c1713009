/*
 * Holds a transition's type string, three integer parameters and frame size, and saves them as a
 * transition tag block. It also drives a Transitions.Transition engine that produces the frames.
 * The engine is created on the first call to GetFrameCount or GetNextFrame and then kept, so it
 * uses whatever values were set at that moment. Parameters must have at least three elements,
 * because saving and engine creation read indices 0 to 2.
 */
using FileInterface;
using System;
using MessageEditor_WPF.Utilities;
using System.Windows;
using System.Drawing;
using Size = System.Windows.Size;

namespace MessageEditor_WPF.AnimationItems.Transitions
{
    public class TransitionHelper
    {
        /// <summary>
        /// Holds the GetDescription text of a TransitionTypes value, or whatever string was passed
        /// in or loaded.
        /// </summary>
        public String TransitionType { get; protected set; }

        public Int32[] Parameters { get; protected set; }
        
        private global::Transitions.Transition _myTransition;
        /// <summary>
        /// Built once from the current settings. The frame size is truncated to whole pixels, so
        /// 1280.6 x 720.2 becomes 1280 x 720.
        /// </summary>
        private global::Transitions.Transition myTransition
        {
            get
            {
                if (_myTransition == null)
                {
                    _myTransition = new global::Transitions.Transition();
                    _myTransition.CreateTransition(TransitionType, new System.Drawing.Size((int)FrameSize.Width, (int)FrameSize.Height), Parameters[0], Parameters[1], Parameters[2]);
                }
                return _myTransition;
            }
        }     
        Size FrameSize;

        /// <summary>
        /// The default is no transition, three zero parameters and an empty frame size.
        /// LoadTransition also returns this when loading fails.
        /// </summary>
        public TransitionHelper()
        {
            TransitionType = TransitionTypes.None.GetDescription();
            Parameters = new Int32[3];
            FrameSize = new Size();
        }
        public TransitionHelper(Size FrameSize, TransitionTypes TransitionType, Int32[] Parameters)
        {
            this.TransitionType = TransitionType.GetDescription();
            this.Parameters = Parameters;
            this.FrameSize = FrameSize;
        }  
        public TransitionHelper(Size FrameSize, String TransitionType, Int32[] Parameters)
        {
            this.TransitionType = TransitionType;
            this.Parameters = Parameters;
            this.FrameSize = FrameSize;
        }

        public void SaveTransition(TagReader Reader)
        {
            Reader.SaveTagRoot("transition", true);
            Reader.SaveTag("type", this.TransitionType);
            Reader.SaveTag("param1", this.Parameters[0].ToString());
            Reader.SaveTag("param2", this.Parameters[1].ToString());
            Reader.SaveTag("param3", this.Parameters[2].ToString());
            Reader.SaveTagRoot("transition", false);
        }
        /// <summary>
        /// Reads tags until '/transition', collecting the type and up to three parameters; any that
        /// are missing keep the None name or zero. An invalid tag result, or running out of tags,
        /// returns a default helper instead. An unknown tag throws.
        /// </summary>
        public static TransitionHelper LoadTransition(Size FrameSize, TagReaderDataTypes Reader)
        {
            string _t = TransitionTypes.None.ToString();
            int[] _p = new int[3];

            while (Reader.ReadNextTag())
            {
                TagResults Result = Reader.Results;

                if (!Result.ResultValid)
                {
                    break; // FAILURE!
                }
                else if (Result.Tag == "/transition")
                {
                    /* SUCCESS! */
                    return new TransitionHelper(FrameSize, _t, _p); 
                }


                #region TagLogErrors    
                else if (Result.Tag == "type")
                {
                    _t = Result.StringResult;
                }
                else if (Result.Tag == "param1")
                {
                    _p[0] = Result.IntResult;
                }
                else if (Result.Tag == "param2")
                {
                    _p[1] = Result.IntResult;
                }
                else if (Result.Tag == "param3")
                {
                    _p[2] = Result.IntResult;
                }
                else
                {
                    throw new NotSupportedException("Not Supported: You tried to LOAD a tag that is currently not supported. [Tag Name: " + Result.Tag + "]");
                }
                #endregion
            }

            return new TransitionHelper();
        }

        public Int32 GetFrameCount()
        {
            return myTransition.GetFrameCount();
        }
        /// <summary>
        /// Returns the engine's frame when CalculateNextFrame reports one; otherwise returns null.
        /// </summary>
        public Bitmap GetNextFrame(Bitmap NextFrame, Bitmap PrevFrame)
        {
            if (myTransition.CalculateNextFrame(NextFrame, PrevFrame))
            {
                return this.myTransition.GetFrame();
            }
            else
            {
                return null;
            }
        }
    }
}
