/*
 * Tracks one content item's upload state for display: progress, info and error messages, and the
 * resulting URL and object id. Setting the info message, the error message or the restart flag
 * recomputes IsInfo, IsError and IsValid. CanBeStarted and IsUploaded are read from validity, the
 * restart flag, the URL and the object id. Reset clears the error and the restart flag but leaves
 * the info message and URL as they are.
 */
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels;
using System;

namespace ContentManager.UI.ViewModels.Cloud.ContentLibrary;

public class UploadItemViewModel : MvvmViewModelBase
{
	private Content _content;

	private int _progress = 0;

	private string? _infoMessage;

	private string? _errorMessage;

	private bool _canBeRestarted;

	private bool _needsWorkingCopy;

	private bool _isValid;

	private bool _isInfo;

	private bool _isError;

	private string? _url;

	private string? _objectId;

	public UploadItemViewModel(Content content)
	{
		Content = content ?? throw new ArgumentNullException(nameof(content));

		// With no messages and no restart flag, the item starts valid, so it can be started until
		// a URL is set.
		IsValid = true;
	}

	public Content Content
	{
		get { return _content; }
		private set
		{
			SetProperty(ref _content, value);
		}
	}

	public int Progress
	{
		get { return _progress; }
		set
		{
			SetProperty(ref _progress, value);
		}
	}

	public string? InfoMessage
	{
		get { return _infoMessage; }
		set
		{
			SetProperty(ref _infoMessage, value);

			SetState();
		}
	}

	public string? ErrorMessage
	{
		get { return _errorMessage; }
		set
		{
			SetProperty(ref _errorMessage, value);

            SetState();
        }
	}

	public bool CanBeRestarted
	{
		get { return _canBeRestarted; }
		set
		{
			SetProperty(ref _canBeRestarted, value);

			SetState();
        }
	}

	public bool NeedsWorkingCopy
	{
		get { return _needsWorkingCopy; }
		set
		{
			SetProperty(ref _needsWorkingCopy, value);
		}
	}

	public bool IsValid
	{
		get { return _isValid; }
		private set
		{
			SetProperty(ref _isValid, value);
		}
	}

	public bool IsInfo
	{
		get { return _isInfo; }
		private set
		{
			SetProperty(ref _isInfo, value);
		}
	}

	public bool IsError
	{
		get { return _isError; }
		private set
		{
			SetProperty(ref _isError, value);
		}
	}

	public string? Url
	{
		get { return _url; }
		set
		{
			SetProperty(ref _url, value);
		}
	}

	public string? ObjectId
	{
		get { return _objectId; }
		set
		{
			SetProperty(ref _objectId, value);
		}
	}

	/// <summary>
	/// Both the URL and the object id must be non-blank, and the item must still be valid, so an
	/// item that has an error message is not counted as uploaded.
	/// </summary>
	public bool IsUploaded => IsValid && !string.IsNullOrWhiteSpace(Url) && !string.IsNullOrWhiteSpace(ObjectId);

	private void SetState()
	{
		IsInfo = !string.IsNullOrWhiteSpace(InfoMessage);

        IsError = !string.IsNullOrWhiteSpace(ErrorMessage);

		// This reads the IsInfo and IsError values set just above, so those two lines must run
		// first.
		IsValid = !IsInfo && !IsError && !CanBeRestarted;
    }

	/// <summary>
	/// A restartable item may start even though IsValid is false, but any non-blank Url blocks
	/// starting; for example, CanBeRestarted true with a null Url gives true.
	/// </summary>
	public bool CanBeStarted => (IsValid || CanBeRestarted) && string.IsNullOrWhiteSpace(Url);

	/// <summary>
	/// IsValid becomes true again only if InfoMessage is also blank.
	/// </summary>
	public void Reset()
	{
		ErrorMessage = null;

        CanBeRestarted = false;
	}
}
