/*
 * Declares UI event hooks, each taking one untyped object argument that implementers must cast
 * themselves.
 */
namespace Jalmevik.Forest { 
	public interface OpInterface { 
         
		void CreateRightMenu(object objs); 
		void DataWindowOnItemChanged(object objs); 
		void QuickFindRow(object objs); 
		void SetNextControl(object objs); 
		void ue_Enter(object objs); 
		void ue_HotKey(object objs); 
		void ue_SetMenu(object objs); 

    }
} 
