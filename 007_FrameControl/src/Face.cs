/*
 * Groups the controllers mounted on one face of a sign with the ConfigGUIElements that owns the
 * face's display boards. Each added controller is bound to those boards through FindDisplayBoards,
 * and selection calls are forwarded to the GUI elements. SaveToConfigStream wraps the controllers'
 * own output in face tags. LoadConfigFromStream reads up to the matching closing tag, creating one
 * controller per controller tag with a copy of the GUI elements. It needs SignSettings to be set
 * first. Payload and service-connector lookups then go to the controllers by index or by board
 * position.
 */
using System;
using System.Drawing;
using FileInterface;
using Communications;
using DataEnum;
using System.Collections.Generic;
using System.IO;

namespace FrameControl
{	
	public class Face
	{
	    protected SignSettingsData ssdData;
		protected ConfigGUIElements cgeElement;
		protected List<Controller> lControllers; //list of the controllers on this frame 
		/// <summary>
		/// The setter casts to List&lt;object&gt;, so assigning any other type throws
		/// InvalidCastException.
		/// </summary>
		public object lDisplayBoards
		{
			get {return cgeElement.lDisplayBoards;}
			set {cgeElement.lDisplayBoards = (System.Collections.Generic.List<object>)value;}	    
		}
		
		public SignSettingsData SignSettings
		{
		    get { return ssdData; }
		    set { ssdData = value; }
		}
		
		public Face (ConfigGUIElements cge)
		{
			lControllers = new List<Controller>();
			cgeElement = cge;
		} 
		
		public void AddDisplayBoard(Object DisplayBoardControlObject)
		{
			cgeElement.AddDisplayBoard(DisplayBoardControlObject);
		}
		
		/// <summary>
		/// Returns null for an index at or past the end; a negative index reaches the list indexer
		/// and throws.
		/// </summary>
		public Controller GetController(int index)
		{
			Controller cOutput = null;
			if (lControllers != null)
			{
				if (index < lControllers.Count)
				{
					cOutput = lControllers[index];	
				}
			}
			return cOutput;
		}
		
		/// <summary>
		/// Binds the controller to the current display boards at once when GUI elements exist;
		/// boards added later need UpdateAllControllersWithDisplayBoards.
		/// </summary>
		public void AddController(Controller c)
		{
			lControllers.Add(c);
			if (cgeElement != null)
			{
				c.FindDisplayBoards(cgeElement.lDisplayBoards);
			}
		}
		
		public void UpdateAllControllersWithDisplayBoards()
		{
			int iCounter = 0;
			while (lControllers != null && iCounter < lControllers.Count)
			{
				Controller c = lControllers[iCounter];
				FindControllerDisplayBoards(c);
				iCounter++;
			}
		}
		
		/// <summary>
		/// Unlike AddController, this does not check cgeElement for null.
		/// </summary>
		public void FindControllerDisplayBoards(Controller c)
		{
			c.FindDisplayBoards(cgeElement.lDisplayBoards);
		}
		
		public int ControllerCount
		{
			get {
				int iOutput = 0;
				if (lControllers != null)
				{
					iOutput = lControllers.Count;
				}
				return iOutput;
			}
		}
		
		public void SelectDisplayBoard(int x, int y, bool ShowOutputText)
		{
			Point p = new Point(x, y);
			cgeElement.SelectDisplayBoard(p, ShowOutputText);
		}
		
		public void DeleteController(Controller c)
		{
			if (c != null && lControllers != null)
			{
				lControllers.Remove(c );
			}
		}
		
		public void SelectControllerOrDisplayBoard(int x, int y, bool ShowOutputText)
		{
			Point p = new Point(x, y);
			cgeElement.SelectControllerOrDisplayBoard(p, ShowOutputText);
		}
		
		public void UnselectAllDisplayBoards(bool HideOutputText)
		{
			cgeElement.UnselectAllDisplayBoards(HideOutputText);
		}
		
		/// <summary>
		/// Each controller writes its own tags between the opening and closing face tags, in list
		/// order, which is the order LoadConfigFromStream recreates them.
		/// </summary>
		public void SaveToConfigStream(TagReader tgLocal)
		{
			tgLocal.SaveTagRoot("face", true);
			
			int iCounter = 0;
			while (lControllers != null && iCounter < lControllers.Count)
			{
				lControllers[iCounter++].SaveToConfigStream(tgLocal);
			}
			tgLocal.SaveTagRoot("face", false);
		}
		
		/// <summary>
		/// Reads tags until the stream runs out or "/face" is reached. For each "controller" tag,
		/// the controller type comes from SignSettings, so ssdData must be set before this call.
		/// Types other than DIS12 and DIS14 create nothing and the tag is skipped. A new controller
		/// is added first, which binds its display boards, and then it reads its own tags from the
		/// same reader.
		/// </summary>
		public void LoadConfigFromStream(TagReaderDataTypes Reader)
		{
			bool bDone = false;
			while (bDone == false)
			{
				bDone = !Reader.ReadNextTag();
				TagResults trReader = Reader.Results;
				if (trReader.ResultValid == true)
				{
					if (trReader.Tag.Equals("/face"))
					{
						bDone = true;
					}
					else if (trReader.Tag.Equals("controller"))
					{
						Controller cNew = null;
						ConfigGUIElements cgNew = null;
						if (this.cgeElement != null)
						{
							cgNew = cgeElement.Copy();
						}
						if (ssdData.ControllerType == ControllerType.DIS12 )
						{
							cNew = new DIS12Controller("loading", ssdData.DisplayBoard, ssdData, cgNew);
						}
						else if (ssdData.ControllerType == ControllerType.DIS14 )
						{
							cNew = new DIS14Controller("loading", ssdData.DisplayBoard, ssdData, cgNew);
						}
						if (cNew != null)
						{
							AddController(cNew);
							cNew.LoadConfigFromStream(Reader);
						}
					}
				} 
			}
		}
		
		/// <summary>
		/// The index is not range-checked; the stream wraps the controller's payload bytes for the
		/// given role.
		/// </summary>
		public MemoryStream GetControllerPayload(int index, ControllerRole role)
		{
			MemoryStream msOutput = new MemoryStream(lControllers[index].GeneratePayLoad(role));
			return msOutput;
		}
		
		public String ControllerPayloadName(int index)
		{
			String sName = lControllers[index].PayLoadName();
			return sName;
		}
		
		/// <summary>
		/// Asks the controllers in order and returns the first non-null connector for the board
		/// position, or null when none matches.
		/// </summary>
		public DISConnector GetServiceConnector(int iBoardX, int iBoardY)
		{
			DISConnector d = null;
			int iCounter = 0;
			bool bFound = false;
			while (iCounter < lControllers.Count && bFound == false)
			{
				d = lControllers[iCounter].GetServiceConnector(iBoardX, iBoardY);
				if (d != null)
				{
					bFound = true;
				}
				iCounter ++;
			}
			return d;
		}
	}
}
