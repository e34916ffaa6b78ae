/*
 * A string-keyed collection of tag values where every operation locks on the instance. It offers
 * add-or-replace, append, remove and lookup. Lookups return an empty string instead of failing
 * when a tag is absent. GetTagsCopy hands out a snapshot, so callers can iterate without holding
 * the lock. Attachments are stored as numbered name, path and MIME tags, and Fork produces an
 * independent copy of the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki{
[DataContract(Name="OzTags" , Namespace="Ozeki")]
[OzA_NiceTypeName("Tags")]
[Serializable]
public class OzTags
{
Dictionary<string,string> _tags;

[DataMember]
[OzA_Fork(OzA_Fork.ForkMode.CopySerialized)]
private Dictionary<string,string> Tags
{
	get{
		// The dictionary is created lazily because data-contract deserialization does not run the
		// constructor, which would otherwise leave the field null.
		return _tags ??(_tags = new Dictionary<string,string>() );
	}
	set{
		_tags  = value;
	}
}
public OzTags()
{
	  _tags = new Dictionary<string, string>();
}

public void AddTag(string tagName)
{
	AddTag(tagName,string.Empty);
}

public void AddTag(string tagName,string tagValue)
{
	lock(this){
		if(Tags.ContainsKey(tagName)){
			Tags[tagName]=tagValue;
		}
		else{
			Tags.Add(tagName,tagValue);
		}
	}
}
public void AddTag(Dictionary<string,string> tags,bool clearAllTags=false)
{
	lock(this){
		if(clearAllTags){
			Tags.Clear();
		}
		foreach(var entry in tags){
			if(Tags.ContainsKey(entry.Key))
				Tags[entry.Key]= entry.Value;
			else
				Tags.Add(entry.Key,entry.Value);
		}
	}
}
public void AppendToTag(string tagName,string tagValue)
{
	 lock(this){
		if(Tags.ContainsKey(tagName)){
			// Appending "b" to an existing "a" gives "a;b", and a missing tag is simply created
			// with the value.
			Tags[tagName]=	Tags[tagName] +";"+ tagValue;
		}
		else{
			Tags.Add(tagName,tagValue);
		}
	}
}
public void RemoveTag(string tagName)
{
	lock(this){
		if(!Tags.ContainsKey(tagName)) return;
		Tags.Remove(tagName);
	}
}

public void Clear()
{
	lock(this){
		Tags.Clear();
	}
}
public bool ContainsTag(string tagName)
{
	lock(this){
		return Tags.ContainsKey(tagName);
	}
}

public string GetTag(string tagName)
{
	 lock(this){
		if(Tags == null) return string.Empty;
		if(!Tags.ContainsKey(tagName)) return string.Empty;
		return Tags[tagName];
	}
}
public bool TryGetTag(string tagName,out string tagvalue)
{
	 lock(this){
	 	tagvalue = string.Empty;
		if(Tags == null) return false;
		if(!Tags.ContainsKey(tagName)) return false;
		tagvalue = Tags[tagName];
		return true;
	}
}
//Note: creates Temporary copy; change local copy doesn't change the original tags
public Dictionary<string,string> GetTagsCopy()
{
	lock (this){
		return this.Tags.ToDictionary(entry=>entry.Key,entry=>entry.Value);
	}
}

// The file is attached as it is: its bytes are sent, whatever the encoding named.
public void AddAttachment(string filepath, OzMessageEncoding encoding)
{
	AddAttachment(filepath);
}

public void AddAttachment(string filepath,int attachmentPosition=0)
{
	string name;
	string mime;
	// A position below 1 means "next free": with two Attachment_Path_ tags present the new
	// attachment gets 3. An explicit position overwrites any tags already at that number.
	if(attachmentPosition < 1){// calculate position
		attachmentPosition=1;
		foreach(var entry in GetTagsCopy()){
			if(entry.Key.StartsWith("Attachment_Path_"))
				attachmentPosition++;
		}
	}
	
	name = System.IO.Path.GetFileName(filepath);
	mime = OzHTTPContentType.GetMimeType(System.IO.Path.GetExtension(filepath));
	
	this.AddTag("Attachment_Name_"+attachmentPosition.ToString(),name);
	this.AddTag("Attachment_Path_"+attachmentPosition.ToString(),filepath);
	this.AddTag("Attachment_Mime_"+attachmentPosition.ToString(),mime);
}

public OzTags Fork()
{
	var ret = new OzTags();
	// The snapshot replaces the dictionary made by the constructor, so later changes to either
	// instance do not affect the other.
	ret._tags = GetTagsCopy();
	
	return ret;
}
}
}
