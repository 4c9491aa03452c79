/*
 * Carries a batch of file metadata records with the time they were collected.
 */
using System;
using System.Collections.Generic;

namespace ZalvaTro.WebServicesShared
{
    public class PostFileInfoRequest
	{
		public DateTime WhenCollected { get; set; }
		public List<ContentFileInfo> FileInfoItems { get; set; }
	}
}
