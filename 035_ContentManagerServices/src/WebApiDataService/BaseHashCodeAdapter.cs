/*
 * Computes integer fingerprints of data-model objects by folding their field values through
 * HashHelper. Subclasses implement GetValuesHashCode and call one of the static helpers here. Each
 * helper first reduces strings and nested objects to ints, then combines those ints in a fixed
 * order, so changing the order or the set of fields changes every result. User and Group both
 * start from the shared subject hash, ACLs fold their entries through GetIEnumerableHashCode, and
 * categories recurse into child categories and their content.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ZalvaTro.Base;

namespace ContentManager.Services.WebApiDataService
{
	public abstract class BaseHashCodeAdapter : IHashCodeAdapter
	{
		public abstract int GetValuesHashCode();

		/// <summary>
		/// Folds the items in sequence: the accumulator is multiplied by a running factor and the
		/// item's hash is added, then the factor itself is multiplied by 378551, so position
		/// matters. Example with item hashes 1 then 2: after the first item, 0 * 63689 + 1 = 1 and
		/// the factor becomes 63689 * 378551; after the second item, the result is that factor + 2.
		/// An empty list returns 0. Items that HashHelper.IsDefault flags add 0 but still shift the
		/// accumulator.
		/// </summary>
		protected static int GetIEnumerableHashCode<T>(IEnumerable<T> list, Func<T, int> hashFunction)
		{
			int retVal = 0;
			int randomPrime = 63689;
			foreach(var item in list)
			{
				retVal = retVal * randomPrime + (HashHelper.IsDefault(item) ? 0 : hashFunction(item));
				randomPrime *= 378551;
			}
			return retVal;
		}

		protected static int GetValuesHashCodeForCompanyInfo(CompanyInfo compInfo)
		{
			var nameHashCode = HashHelper.GetDeterministicHashCode(compInfo.Name);
			return HashHelper.GetHashCode(compInfo.Id, nameHashCode);
		}

		protected static int GetValuesHashCodeForGroup(Group group)
		{
			var userIdHashCode = HashHelper.GetHashCode<Guid>(group.UserIds);
			return HashHelper.GetHashCode(GetValuesHashCodeForSubject(group), userIdHashCode);
		}

		protected static int GetValuesHashCodeForUser(User user)
		{
			var isAdminHashCode = HashHelper.GetHashCode(GetValuesHashCodeForSubject(user), user.IsAdministrator);
			var passwordHashCode = HashHelper.GetDeterministicHashCode(new [] { user.PasswordHash, user.Salt, user.Hash, user.EmailAddress });
			return HashHelper.GetHashCode(isAdminHashCode, passwordHashCode);
		}

		protected static int GetValuesHashCodeForAcl(AccessControlList acl)
		{
			return HashHelper.GetHashCode(acl.UniqueId.GetHashCode(),
				acl.LevelId,
				GetIEnumerableHashCode(acl.Entries, GetValuesHashCodeForAccessControlEntry));
		}

		protected static int GetValuesHashCodeForContent(Content content)
		{
			// The content's own URL comes first, then its additional resources, then any subtype
			// URLs appended below; null or empty URLs are skipped in the loop at the end.
			var urls = new List<DynamicUrl>() { content.DynamicUrl };
			urls.AddRange(content.AdditionalResources);

			var propertiesList = new List<int>
			{
				HashHelper.GetDeterministicHashCode(new[] { content.Name, content.Description, content.Label, content.DurationVariableName })
			};

			if (content.Contents != null && content.Contents.Any())
			{
				propertiesList.Add(HashHelper.GetDeterministicHashCode(content.Contents.Keys));
				foreach (Guid guid in content.Contents.Values)
				{
					propertiesList.Add(guid.GetHashCode());
				}
			}

			propertiesList.Add(HashHelper.GetDeterministicHashCode(content.BarCodes));

			propertiesList.Add(HashHelper.GetHashCode(content.Duration, content.UpdateInterval, content.UseExactDuration));

			// Only the first matching subtype in this chain adds its URLs.
			if (content is TextContent)
			{
				TextContent tmgc = content as TextContent;
				urls.Add(tmgc.TextUrl);
				urls.Add(tmgc.BackgroundUrl);
			}
			else if (content is EventListContent)
			{
				EventListContent elc = content as EventListContent;
				urls.Add(elc.Layout.Background);
			}
			else if (content is MapContent)
			{
				MapContent mc = content as MapContent;
				urls.AddRange(mc.FloorUrls);
			}
			else if (content is SlotTopperContent)
			{
				SlotTopperContent stc = content as SlotTopperContent;
				urls.Add(stc.MeterUrl);
				urls.Add(stc.BitmapFontLocation);
				urls.Add(stc.Layout.Background);
			}
			else if (content is ClockContent)
			{
				ClockContent cc = content as ClockContent;
				urls.Add(cc.Layout.Background);
			}
			else if (content is FormatTemplate)
			{
				FormatTemplate ft = content as FormatTemplate;
				urls.Add(ft.BackgroundUrl);
			}

			foreach (DynamicUrl url in urls)
			{
				if (!DynamicUrl.IsNullOrEmpty(url))
				{
					propertiesList.Add(url.GetHashCode());
				}
			}

			return HashHelper.GetHashCode<int>(propertiesList);
		}

		protected static int GetValuesHashCodeForCategory(CategoryBase category)
		{
			var propertiesList = new List<int>();

			// Recurses into child categories; among descendant items only Content instances
			// contribute, and the name is added last.
			foreach (var catBase in category.DescendantCategories)
			{
				propertiesList.Add(GetValuesHashCodeForCategory(catBase));
			}

			foreach (var extLev in category.DescendantItems)
			{
				if (extLev is Content content)
				{
					propertiesList.Add(GetValuesHashCodeForContent(content));
				}
			}

			propertiesList.Add(HashHelper.GetDeterministicHashCode(category.Name));

			return HashHelper.GetHashCode<int>(propertiesList);
		}

		private static int GetValuesHashCodeForAccessControlEntry(AccessControlEntry ace)
		{
			return ace.GetHashCode();
		}

		private static int GetValuesHashCodeForSubject(Subject subject)
		{
			var boolAndIdHashCode = HashHelper.GetHashCode(subject.UniqueId.GetHashCode(), subject.IsActiveDirectoryObject);
			var stringsHashCode = HashHelper.GetDeterministicHashCode(new[] { subject.SsoId, subject.AdsPath, subject.Description });
			return HashHelper.GetHashCode(boolAndIdHashCode, stringsHashCode);
		}
	}
}
