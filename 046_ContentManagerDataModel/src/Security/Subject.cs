using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel.Security
{
   /// <summary>
   /// Base class for XML data user and user group thhat is intended
   /// to be stored within the CMS server's registry.
   /// </summary>
   [Serializable]
   [XmlInclude(typeof(User))]
   [XmlInclude(typeof(Group))]
   public abstract class Subject : ExternallyReferencedLevel
   {
      /// <summary>
      /// Description of the XML data
      /// </summary>
      public virtual string? Description
      {
         get => _description;
         set => ProcessChange(ref _description, value, "Description");
      }

      /// <summary>
      /// Indicates if this is an Active Directory object
      /// </summary>
      public virtual bool IsActiveDirectoryObject
      {
         get => _isActiveDirectoryObject;
         set
         {
            // Unchanged values skip ProcessChange entirely.
            if (IsActiveDirectoryObject != value)
            {
               ProcessChange(ref _isActiveDirectoryObject, value, "Active Directory");
            }
         }
      }

      public virtual string? AdsPath
      {
         get => _adsPath;
         // Unlike the other properties, this passes Changed and has no equality guard.
         set => ProcessChange(ref _adsPath, value, "Active Directory Path", Changed);
      }

      public virtual string? SsoId
      {
         get => _ssoId;
         set
         {
            if (SsoId != value)
            {
               ProcessChange(ref _ssoId, value, "SSO Id");
            }
         }
      }

      /// <summary>
      /// Assigns all state from the parameter i.e. this instance becomes a
      /// clone of <paramref name="source"/> in every way equal.
      /// </summary>
      /// <param name="source"></param>
      public override void Assign(object? source)
      {
         if(this != source)
         {
            base.Assign(source);

            var subject = (Subject) source!;

            // Copies go through the setters, so each difference is handled by ProcessChange.
            Description = subject.Description;
            IsActiveDirectoryObject = subject.IsActiveDirectoryObject;
            AdsPath = subject.AdsPath;
            SsoId = subject.SsoId;
         }
      }

      private string? _description;
      private bool _isActiveDirectoryObject;
      private string? _adsPath;
      private string? _ssoId;
   }
}
