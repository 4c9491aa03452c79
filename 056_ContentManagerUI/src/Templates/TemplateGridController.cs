/*
 * Shows template categories, templates and their regions as rows of a tree grid, and routes each
 * user action through an OpChecker permission check, a dialog and a DataProviderService update.
 * ItemMap (inherited) links template and category ids to nodes, and RegionMap does the same for
 * regions; LevelFromNode uses both maps to turn a node back into a level. Region-level edits end
 * in UpdateTemplate, which saves the template and refills its row in place. Adds, deletes and
 * imports end in LoadTemplateGrid, which clears both maps and rebuilds every row while keeping the
 * expansion state. Ids that are created or imported go into _newItems, so rebuilt rows show them
 * highlighted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

using ZALVATRO.ContentManagerShared.Export;
using ZalvaTro.Download.Context;

using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Properties;
using ContentManager.UI.Saving;
using ContentManager.UI.Shared;
using ContentManager.UI.TreeGrid;

namespace ContentManager.UI.Templates
{
	public class TemplateGridController : GridControllerBase
	{
		/// <summary>
		/// Counter that NewTemplate uses for default names. It only ever increases while the
		/// controller lives, so cancelled creations still use up numbers.
		/// </summary>
		private int _formatTemplateOrdinal;
		/// <summary>
		/// Maps region ids to nodes in both directions. It is kept apart from ItemMap so that
		/// LevelFromNode can tell region rows from template and category rows. FillTemplateNode
		/// refills it for each template, and LoadTemplateGrid clears it.
		/// </summary>
		private BidiMap<Guid, ITreeGridNode> RegionMap { get; } = new BidiMap<Guid, ITreeGridNode>();

		/// <summary>
		/// Returns false for any region that has no row at the moment, for example a region whose
		/// template the user cannot view.
		/// </summary>
		public bool TryGetRegionValue(Guid key, out ITreeGridNode node)
		{
			return RegionMap.TryGetValue(key, out node);
		}
		
		/// <summary>
		/// The new template is stored only when the editor, opened in creation mode with no
		/// channel, returns true. If the user cancels, nothing is saved.
		/// </summary>
		public void NewTemplate(FormatTemplateCategory parent)
		{
			if (OpChecker.CheckAddTemplate(parent, DataProviderService))
			{
				IDataLookupHelper dataHelper = DataProviderService;
				string nameBase;
				// The counter is incremented before each test, so the first unused name wins. For
				// example, with the counter at 0 and "Template 1" and "Template 2" already
				// present, the loop ends on "Template 3".
				do
				{
					_formatTemplateOrdinal++;
					nameBase = "Template " + _formatTemplateOrdinal;

				} while (dataHelper.FindTemplateByName(nameBase) != null);

				var template = new FormatTemplate
				{
					CreationTime = DateTime.Now,
					SuggestedRecurrence = new Recurrence { },
					Name = nameBase,
					Size = new Size(1920, 1080),
					Parent = parent,
				};
				if (DialogDispatcher.EditFormatTemplate(template, this, new BasicContext(null, DataProviderService), true, OpChecker))
				{
					AddNewTemplate(template, parent);
				}
			}
		}

		/// <summary>
		/// The category object is built first but is kept only when both permission checks pass and
		/// the entity dialog reports a change. The method returns false for a denied permission, an
		/// uneditable entity or a cancelled dialog.
		/// </summary>
		public bool CreateAndAddTemplateCategory(FormatTemplateCategory parentCategory = null)
		{
			bool changed = false;

			var category = new FormatTemplateCategory { CreationTime = DateTime.Now };

			if (OpChecker.CheckAddTemplateCategory(parentCategory, DataProviderService))
			{
				if (EntityPropertiesForm.CanEditEntity(category))
				{
					AccessControlList acl = AclForEntity(category);
					changed = DialogDispatcher.EditEntity(category, DataProviderService, acl);
				}
			}

			if (changed)
			{
				_newItems.Add(category.UniqueId); //Order of occurrence of these lines is important!
				// A child category is attached to its parent, and then the parent is saved. A root
				// category is added to the provider directly.
				if(parentCategory != null)
				{
					parentCategory.AddCategory(category);
					DataProviderService.UpdateTemplateCategory(parentCategory);
				}
				else
				{
					DataProviderService.AddTemplateCategory(category); //Order of occurrence of these lines is important!
				}
			}
			return changed;
		}

		/// <summary>
		/// Selected rows are turned into levels, and region rows are dropped. When the
		/// right-clicked item is outside the selection, it alone is returned. For example, with two
		/// templates selected and a third one right-clicked, only the third comes back. When
		/// forContextMenu is false, the selection is returned as it is.
		/// </summary>
		public IEnumerable<ILevel> GetSelectedTemplateItems(ILevel selectedTemplateOrCategory, bool forContextMenu = true)
		{
			var items = new List<ILevel>(_grid.TypedSelectedRows.Count());
			items.AddRange(_grid.TypedSelectedRows.Select(node => LevelFromNode(node)).Where(level => !(level is FormatTemplateRegion)));

			// if the selected item is the context menu, and if it is not selected as part of the multi-selection
			// use only it for the selected items
			if (forContextMenu && !items.Contains(selectedTemplateOrCategory))
			{
				items.Clear();
				items.Add(selectedTemplateOrCategory);
			}
			return items;
		}
		
		/// <summary>
		/// Stores the template under its parent category, or at the top level when parent is null.
		/// It then marks the template as new, rebuilds the grid and scrolls to its row. The scroll
		/// is skipped when the template has no row because the user cannot view it.
		/// </summary>
		public void AddNewTemplate(FormatTemplate template, FormatTemplateCategory parent)
		{
			IDataProviderHelper dataHelper = DataProviderService;

			if (parent != null)
			{
				parent.AddTemplate(template);
				dataHelper.UpdateTemplateCategory(parent);
			}
			else
			{
				dataHelper.AddTemplate(template);
			}

			_newItems.Add(template.UniqueId);
			_grid.Select(); // Move the focus away from the gird to cause row's value to be updated in case
							// an existing cell value got focus when save was selected (DE2843)

			LoadTemplateGrid();

			if (ItemMap.TryGetValue(template.UniqueId, out ITreeGridNode node))
			{
				node.EnsureVisible();
			}
		}
		
		/// <summary>
		/// Rebuilds the whole grid and returns the number of template rows that were added.
		/// Category and region rows are not counted.
		/// </summary>
		public int LoadTemplateGrid()
		{
			ITreeGrid templateGrid = _grid;

			// Capture information about expansion state.
			var selectedAndExpandedIds = new HashSet<Guid>(); // Make a list from the selected and the expanded.
			// The same set is passed for both outputs, and the rebuild uses it only to expand
			// rows, so a row that was selected comes back expanded.
			TreeUtil.GetExpandedSelected(templateGrid.TypedRows, ItemMap, selectedAndExpandedIds, selectedAndExpandedIds); // Restore here...

			// EndUpdate sits in finally, so the grid resumes drawing even when loading the rows
			// throws.
			templateGrid.BeginUpdate();
			try
			{
				// Both maps are emptied together with the rows so that no entry points to a node
				// that is gone. AddTemplateRows then fills them again.
				ItemMap.Clear();
				RegionMap.Clear();

				IList templateRows = templateGrid.Rows;
				templateRows.Clear();

				ItemCount = AddTemplateRows(templateRows, selectedAndExpandedIds);
			}
			finally
			{
				templateGrid.EndUpdate();
			}
			
			// Recalculating and sorting happen after EndUpdate, so they run once on the finished
			// row set.
			templateGrid.RecalculateGrid();
			templateGrid.Sort();

			return ItemCount;
		}

		/// <summary>
		/// Needs remove permission on the template and, when the template is in use, the user's
		/// confirmation. The method returns true only after the region is removed and the template
		/// is saved.
		/// </summary>
		public bool DeleteRegion(FormatTemplateRegion ftr, FormatTemplate template)
		{
			bool confirmed = false;
			if (CheckRemoveTemplateRegion(template))
			{
				IList<ILevel> nodesUsingContent = DataProviderService.FindContentReferences(template);
				if (CheckTemplateReferences(template, nodesUsingContent))
				{
					template.DeleteRegion(ftr);
					UpdateTemplate(template);
					confirmed = true;
				}
			}
			return confirmed;
		}

		/// <summary>
		/// Null or empty input returns at once. Autosave stays paused through the permission check
		/// and the deletion, and the finally block resumes it even after an exception. The grid is
		/// reloaded only when at least one item was actually deleted.
		/// </summary>
		public void DeleteTemplatesAndCategories(IEnumerable<ILevel> itemsToDelete, bool showConfirmation = true)
		{
			if (itemsToDelete == null || !itemsToDelete.Any())
				return;

			try
			{
				Autosave.Pause();

				if (CheckDeleteTemplatesAndCategories(itemsToDelete, true))
				{
					IEnumerable<ILevel> deleteItems = DeleteItemsAndCategories(itemsToDelete, showConfirmation, ContentRefType.Template);

					if (deleteItems.Any())
						LoadTemplateGrid();
				}
			}
			finally
			{
				Autosave.Resume();
			}
		}

		/// <summary>
		/// Ignores nodes that belong to another grid. Templates and categories share ItemMap, so an
		/// id found there is looked up as a template first and then as a category. The method
		/// returns null when neither map knows the node.
		/// </summary>
		public override ILevel LevelFromNode(ITreeGridNode node)
		{
			ILevel level = null;

			if (node != null && node.TreeGridName == _grid.Name)
			{
				Guid id;
				if (ItemMap.TryGetKey(node, out id))
				{
					level = DataProviderService.FindTemplate(id);

					//if level is null, maybe it's a template category
					if (level == null)
					{
						level = DataProviderService.FindTemplateCategory(id);
					}
				}
				else if (RegionMap.TryGetKey(node, out id))
				{
					level = DataProviderService.FindRegion(id);
				}
			}
			return level;
		}

		/// <summary>
		/// The order is: permission check, a warning when the template is referenced, the editor
		/// with the channel context, and then a save with an in-place row refresh and a scroll to
		/// the row.
		/// </summary>
		public void EditFormatTemplate(FormatTemplate ft, Channel channel)
		{
			if (OpChecker.CheckEditTemplate(ft, DataProviderService))
			{
				IList<ILevel> nodesUsingContent = DataProviderService.FindContentReferences(ft);
				if (CheckTemplateReferences(ft, nodesUsingContent))
				{
					var playerContext = new BasicContext(channel, DataProviderService);
					if (DialogDispatcher.EditFormatTemplate(ft, this, playerContext, false, OpChecker))
					{
						UpdateTemplate(ft);
						if (ItemMap.TryGetValue(ft.UniqueId, out ITreeGridNode node))
						{
							node.EnsureVisible();
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true only when the entity dialog reports a change, and only then is the category
		/// saved.
		/// </summary>
		public bool EditTemplateCategory(FormatTemplateCategory category)
		{
			bool changed = false;
			if (OpChecker.CheckEditTemplateCategory(category, DataProviderService))
			{
				if (EntityPropertiesForm.CanEditEntity(category))
				{
					AccessControlList acl = AclForEntity(category);
					changed = DialogDispatcher.EditEntity(category, DataProviderService, acl);
				}
				if (changed)
				{
					DataProviderService.UpdateTemplateCategory(category); //no need for channel propagation, only description and name is here
				}
			}
			return changed;
		}

		/// <summary>
		/// Checks create permission in the target for each kind of item present. It then checks
		/// delete permission at the current location without showing a message. Any failure
		/// produces one error that names the target, or "Root Level" when the target is null. Every
		/// item that is not a FormatTemplate is cast to FormatTemplateCategory, so callers must
		/// pass only templates and categories.
		/// </summary>
		public bool MoveToTemplateCategory(IEnumerable<ILevel> items, FormatTemplateCategory targetCategory)
		{
			bool move = true;

			bool containsTemplates = items.Any(x => x is FormatTemplate);
			bool containsTemplateCategories = items.Any(x => x is FormatTemplateCategory);

			if (containsTemplates && !OpChecker.CanCreateTemplate(targetCategory, DataProviderService))
			{
				move = false;
			}

			if (move && containsTemplateCategories && !OpChecker.CanCreateTemplateCategory(targetCategory, DataProviderService))
			{
				move = false;
			}

			if (move)
			{
				move = CheckDeleteTemplatesAndCategories(items, false);
			}

			if (move)
			{
				foreach (ILevel item in items)
				{
					if (item is FormatTemplate template)
					{
						DataProviderService.MoveTemplate(template, targetCategory);
					}
					else
					{
						DataProviderService.MoveTemplateCategory((FormatTemplateCategory)item, targetCategory);
					}
				}
			}
			else
			{
				string targetCategoryName = (targetCategory != null ? targetCategory.Name : "Root Level");
				DialogDispatcher.ShowErrorMessage("You don't have sufficient permissions to move the selected templates and/or categories to '" + targetCategoryName + "'.", "Permissions");
			}

			return move;
		}

		/// <summary>
		/// Forwards to the grid's hit test and reports whether the point is on the header row.
		/// </summary>
		public ITreeGridNode TemplateGridMouseClickHitTest(Point point, out bool isHeaderRow)
		{
			return _grid.MouseClickHitTest(point, out isHeaderRow);
		}

		/// <summary>
		/// Returns true only when the region dialog is accepted. The new region then joins the
		/// template, and the template is saved.
		/// </summary>
		public bool AddRegionToTemplate(FormatTemplate ft)
		{
			bool isChanged = false;
			if (OpChecker.CheckAddTemplateRegion(ft, DataProviderService))
			{
				IList<ILevel> nodesUsingContent = DataProviderService.FindContentReferences(ft);
				if (CheckTemplateReferences(ft, nodesUsingContent))
				{
					var region = new FormatTemplateRegion();

					// The region is given the template and the "Region {0}" name pattern before
					// the dialog opens.
					region.Initialize(ft, "Region {0}");

					// For now no user interface to set specific border corner radius, so set it to sharp corners
					region.SetUniformBorderCornerRadius(0);

					var playerContext = new BasicContext(null, DataProviderService);
					isChanged = DialogDispatcher.EditFormatTemplateRegionProperties(region, DataProviderService, playerContext, null);
					if (isChanged)
					{
						ft.AddRegion(region);

						// When Contents holds exactly one entry after the add, for example the
						// first region added to an empty template, that region becomes the
						// sequence region.
						if (ft.Contents.Count == 1)
						{
							ft.SequenceRegionId = region.UniqueId;
						}

						UpdateTemplate(ft);
					}
				}
			}
			return isChanged;
		}

		/// <summary>
		/// Copies are always placed at the top level (null parent), and add permission is checked
		/// for the top level. The method returns false for any level that is neither a template nor
		/// a category.
		/// </summary>
		public bool DuplicateTemplateOrTemplateCategory(ILevel selectedTemplateOrCategory)
		{
			bool changed = false;
			if (selectedTemplateOrCategory is FormatTemplate templateToCopy)
			{
				if (OpChecker.CheckAddTemplate(null, DataProviderService))
				{
					DataProviderService.CopyTemplate(templateToCopy, null);
					changed = true;
				}
			}
			else if (selectedTemplateOrCategory is FormatTemplateCategory categoryToCopy)
			{
				if (OpChecker.CheckAddTemplateCategory(null, DataProviderService))
				{
					DataProviderService.CopyTemplateCategory(categoryToCopy, null);
					changed = true;
				}
			}
			return changed;
		}

		/// <summary>
		/// The copy is made for the category, then also added to the category, and the category is
		/// saved. The category is dereferenced, so it must not be null.
		/// </summary>
		public bool AddDuplicatedTemplateToCategory(FormatTemplate originalTemplate, FormatTemplateCategory category)
		{
			bool changed = false;
			if (OpChecker.CheckAddTemplate(category, DataProviderService))
			{
				FormatTemplate copiedTemplate = DataProviderService.CopyTemplate(originalTemplate, category);
				category.AddTemplate(copiedTemplate);
				DataProviderService.UpdateTemplateCategory(category);

				changed = true;
			}
			return changed;
		}

		/// <summary>
		/// Same steps as AddDuplicatedTemplateToCategory, but for a whole category copied under
		/// another category. The target must not be null.
		/// </summary>
		public bool AddDuplicatedTemplateCategoryToCategory(FormatTemplateCategory originalCategory, FormatTemplateCategory category)
		{
			bool changed = false;
			if (OpChecker.CheckAddTemplateCategory(category, DataProviderService))
			{
				FormatTemplateCategory copiedCategory = DataProviderService.CopyTemplateCategory(originalCategory, category);
				category.AddCategory(copiedCategory);
				DataProviderService.UpdateTemplateCategory(category);

				changed = true;
			}
			return changed;
		}

		/// <summary>
		/// Edits only the template properties. Unlike EditFormatTemplate, it shows no warning when
		/// the template is referenced.
		/// </summary>
		public void EditFormatTemplateProperties(FormatTemplate ft, Channel channel)
		{
			if (OpChecker.CheckEditTemplate(ft, DataProviderService))
			{
				var playerContext = new BasicContext(channel, DataProviderService);
				if (DialogDispatcher.EditFormatTemplateProperties(ft, DataProviderService, playerContext))
				{
					UpdateTemplate(ft);
					if (ItemMap.TryGetValue(ft.UniqueId, out ITreeGridNode node))
					{
						node.EnsureVisible();
					}
				}
			}
		}

		/// <summary>
		/// The template is read again from the provider by id, and the dialog opens only if that
		/// stored template still contains the region. After an accepted edit, the stored template
		/// is saved and the mediator is asked whether the preview must restart.
		/// </summary>
		public void EditFormatTemplateRegion(FormatTemplateRegion region, ScheduledFormatTemplateRegion scheduledRegion)
		{
			if (region == null)
				throw new ArgumentNullException(nameof(region));

			if (CheckEditTemplateRegion(region))
			{
				// The player context comes from the scheduled region, which may be null.
				var playerContext = PlayerContext.FromScheduledContent(scheduledRegion, DataProviderService);
				var template = DataProviderService.FindTemplate(region.Template.UniqueId);
				if (template.RegionById(region.UniqueId) != null)
				{
					if (DialogDispatcher.EditFormatTemplateRegionProperties(region, DataProviderService, playerContext, scheduledRegion))
					{
						UpdateTemplate(template);
						Mediator.CheckForPreviewRestart();
					}
				}
			}
		}

		/// <summary>
		/// Opens the condition dialog with the cloud label settings. This method does not call
		/// UpdateTemplate afterwards.
		/// </summary>
		public void EditFormatTemplateCondition(FormatTemplate ft)
		{
			if (OpChecker.CheckEditTemplate(ft, DataProviderService))
			{
				DialogDispatcher.EditTemplateOrContentOrAppCondition(ft, DataProviderService, Mediator.GetCloudLabelSettings());
			}
		}

		public void EditFormatTemplateVariables(FormatTemplate ft)
		{
			if (OpChecker.CheckEditTemplate(ft, DataProviderService))
			{
				EditTemplateOrContentVariables(ft);
			}
		}

		public void EditFormatTemplateRegionVariables(FormatTemplateRegion region)
		{
			if (CheckEditTemplateRegion(region))
			{
				EditTemplateOrContentVariables(region);
			}
		}

		/// <summary>
		/// Requires recursive add permission. An empty path opens a file dialog, and any other path
		/// is imported directly. Guid.Empty stands for the top level. The media folder and the
		/// category are passed by ref because the import can change both. Imported ids are
		/// highlighted, the first one is scrolled into view, and a non-empty media folder is
		/// written back to the user settings.
		/// </summary>
		public void ImportTemplateLibrary(string path, Func<ICollection<Conflict>, bool> handleConflicts, FormatTemplateCategory category = null)
		{
			if (!OpChecker.CheckAddTemplateRecursive(DataProviderService))
				return;

			string defaultMediaFolder = Properties.Settings.Default.MediaPath;
			Guid cat = category == null ? Guid.Empty : category.UniqueId;
			
			IEnumerable<Guid> importedTemplatesIds = string.IsNullOrEmpty(path) 
				? ImportTemplateFromFileDialog(DataProviderService, handleConflicts, ref defaultMediaFolder, ref cat) 
				: ImportTemplateFromFile(path, DataProviderService, handleConflicts, ref defaultMediaFolder, ref cat);

			if (importedTemplatesIds.Any())
			{
				foreach (Guid id in importedTemplatesIds)
				{
					_newItems.Add(id);
				}

				_grid.Select(); //move the focus away from the gird to cause row's value to be updated in case
								//    an existing cell value got focus when save was selected (DE2843)

				LoadTemplateGrid();
				if (importedTemplatesIds.Any() && ItemMap.TryGetValue(importedTemplatesIds.First(), out ITreeGridNode node))
				{
					node.EnsureVisible();
				}

				if (!string.IsNullOrEmpty(defaultMediaFolder))
					Properties.Settings.Default.MediaPath = defaultMediaFolder; //store it in user settings for next time
			}
		}

		/// <summary>
		/// Thin wrappers around OpChecker follow, each passing DataProviderService as the lookup
		/// source.
		/// </summary>
		public bool CheckEditTemplateRegion(FormatTemplateRegion region)
		{
			return OpChecker.CheckEditTemplateRegion(region, DataProviderService);
		}

		public bool CanAddToTemplateCategory(ILevel templateOrCategory)
		{
			return OpChecker.CanAddToTemplateCategory(templateOrCategory, DataProviderService);
		}

		public bool CanAddCategoryToTemplateCategory(ILevel templateOrCategory)
		{
			return OpChecker.CanAddCategoryToTemplateCategory(templateOrCategory, DataProviderService);
		}

		public bool CanRemoveFromTemplateCategory(ILevel templateOrCategory)
		{
			return OpChecker.CanRemoveFromTemplateCategory(templateOrCategory, DataProviderService);
		}

		public bool CanDuplicateInTemplateCategory(ILevel templateOrCategory)
		{
			return OpChecker.CanDuplicateInTemplateCategory(templateOrCategory, DataProviderService);
		}

		/// <summary>
		/// The grid's current column settings are stored as the defaults before the saved order is
		/// applied. This gives ResetColumnOrder something to return to, so this method must run
		/// before ResetColumnOrder.
		/// </summary>
		public void RestoreColumnOrder(Properties.Settings settings)
		{
			ColumnSettingsDefault = _grid.GetColumnSettings();
			_grid.RestoreColumnOrderForGrid(_gridColumnMap, settings.TemplateColumns);
		}

		public void RestoreColumnVisibility(Properties.Settings settings)
		{
			_grid.RestoreColumnVisibilityForGrid(settings.TemplateColumns);
		}

		/// <summary>
		/// Overwrites the saved template columns with the defaults captured by RestoreColumnOrder
		/// and reapplies them to the grid.
		/// </summary>
		public void ResetColumnOrder(Properties.Settings settings)
		{
			settings.TemplateColumns = ColumnSettingsDefault;
			_grid.RestoreColumnOrderForGrid(_gridColumnMap, settings.TemplateColumns);
		}

		/// <summary>
		/// Only writes the current columns into the settings object; it does not persist them.
		/// </summary>
		public void SaveTreeGridSettings(Properties.Settings userSettings)
		{
			userSettings.TemplateColumns = _grid.GetColumnSettings();
		}

		// AddTemplateRows() calls NewNodeFromTemplate() and NewNodeFromTemplateCategory().
		// It counts the number of items added.
		private int AddTemplateRows(IList rows, ISet<Guid> expandedIds)
		{
			int count = 0;
			IList<FormatTemplate> templates = DataProviderService.FindTemplateItems();

			foreach (FormatTemplate template in templates)
			{
				if (NewNodeFromTemplate(template, rows, expandedIds))
				{
					count++;
				}
			}

			IEnumerable<FormatTemplateCategory> templateCategories = DataProviderService.TemplateCategories;
			foreach (FormatTemplateCategory templateCategory in templateCategories)
			{
				count += NewNodeFromTemplateCategory(templateCategory, rows, expandedIds);
			}
			return count;
		}

		/// <summary>
		/// Templates the user cannot view get no row and no ItemMap entry, and the method returns
		/// false for them. The icon is looked up with a blank FormatTemplate, so all template rows
		/// share one image.
		/// </summary>
		private bool NewNodeFromTemplate(FormatTemplate template, IList rows, ISet<Guid> expandedIds)
		{
			// Assume a null node will be returned.
			bool added = false;

			string imageKeyTemplate = LevelManager.ImageKeyForLevel(new FormatTemplate(), DataProviderService);
			int imageIndexTemplate = _grid.ImageIndexOfKey(imageKeyTemplate);

			if (OpChecker.CanViewLevel(template, DataProviderService))
			{
				// Add a blank item. This will be filled when we use FillTemplateNode.
				ITreeGridNode node = TreeGridNodeFactory.Create("Loading...", imageIndexTemplate);

				// The map entry is written before the row is filled, so the node can be found by
				// id as soon as it exists.
				ItemMap[template.UniqueId] = node;

				// Highlight any new nodes.
				node.Highlighted = _newItems.Contains(template.UniqueId);

				// Loads the group cells.
				FillTemplateNode(template, node);
				rows.Add(node);

				// Keep items expanded between grid updates, or edit actions.
				if (expandedIds.Contains(template.UniqueId))
				{
					node.Expanded = true;
				}
				added = true;
			}
			return added;
		}
		
		/// <summary>
		/// Returns the number of viewable templates in this category's subtree; the category row
		/// itself is not counted. A category the user cannot view hides its whole subtree.
		/// </summary>
		private int NewNodeFromTemplateCategory(FormatTemplateCategory templateCategory, IList rows, ISet<Guid> expandedIds)
		{
			int count = 0;

			string imageKeyTemplate = LevelManager.ImageKeyForLevel(new FormatTemplateCategory(), DataProviderService);
			int imageIndexTemplate = _grid.ImageIndexOfKey(imageKeyTemplate);

			if (OpChecker.CanViewLevel(templateCategory, DataProviderService))
			{
				// Add a blank item. This will be filled when we use FillTemplateCategoryNode.
				ITreeGridNode node = TreeGridNodeFactory.Create("Loading...", imageIndexTemplate);
				ItemMap[templateCategory.UniqueId] = node;

				// Loads the group cells.
				int childrenAdded = FillTemplateCategoryNode(templateCategory, node, expandedIds);

				rows.Add(node);

				// Keep items expanded between grid updates, or edit actions.
				if (expandedIds.Contains(templateCategory.UniqueId))
				{
					node.Expanded = true;
				}

				// Highlight any new nodes.
				node.Highlighted = _newItems.Contains(templateCategory.UniqueId);

				count += childrenAdded;
			}
			return count;
		}
		
		/// <summary>
		/// Used both while loading and after a save. It rebuilds the cells and the region children,
		/// and it replaces the RegionMap entries of this template's regions.
		/// </summary>
		private void FillTemplateNode(FormatTemplate template, ITreeGridNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			if (template == null)
			{
				throw new ArgumentNullException(nameof(template));
			}

			//Keep item expanded between grid updates, or edit actions.
			bool expanded = node.Expanded;

			// Cells are placed by column name through _gridColumnMap. Any column not set here
			// stays null.
			var value = new object[_grid.ColumnCount];
			value[_gridColumnMap["Name"]] = new NameLevelValue(template);
			value[_gridColumnMap["Description"]] = template.Description;
			value[_gridColumnMap["SuggestedRecurrence"]] = template.SuggestedRecurrence;
			value[_gridColumnMap["BackgroundImage"]] = template.BackgroundUrl;
			value[_gridColumnMap["Width"]] = template.Width;
			value[_gridColumnMap["Height"]] = template.Height;

			string imageKeyTemplateRegion = LevelManager.ImageKeyForLevel(new FormatTemplateRegion(), DataProviderService);
			int imageIndexTemplateRegion = _grid.ImageIndexOfKey(imageKeyTemplateRegion);
			node.Value = value;
			// Region children are rebuilt from scratch, so regions deleted from the template
			// disappear from the row.
			node.Items.Clear();
			foreach (FormatTemplateRegion region in template.FormatTemplateRegions)
			{
				ITreeGridNode regionNode = NewNodeFromTemplateRegion(region, imageIndexTemplateRegion);
				RegionMap[region.UniqueId] = regionNode;
				node.Items.Add(regionNode);
			}

			if (expanded)
			{
				// ExpandAll also opens the region children that were just recreated.
				node.ExpandAll();
			}
		}
		
		/// <summary>
		/// Returns true for empty input. The first failure stops the loop, and the message is shown
		/// once.
		/// </summary>
		private bool CheckDeleteTemplatesAndCategories(IEnumerable<ILevel> items, bool showErrorMessage)
		{
			bool allChecked = true;
			// Template permissions are checked once per parent category, with Guid.Empty for the top level.
			// Later templates under a parent already checked are skipped; categories are always checked.
			var parentsChecked = new HashSet<Guid>();
			foreach (ILevel i in items)
			{
				// Any item whose parent is not a template category is treated as top level
				// (Guid.Empty).
				var parentCategory = i.Parent as FormatTemplateCategory;
				Guid parentCategoryId = parentCategory != null ? parentCategory.UniqueId : Guid.Empty;

				if (i is FormatTemplateCategory || !parentsChecked.Contains(parentCategoryId))
				{
					switch (i)
					{
						case FormatTemplate template:
							if (!OpChecker.CanDeleteTemplate(parentCategory, DataProviderService))
								allChecked = false;
							break;
						case FormatTemplateCategory category:
							if (!OpChecker.CanDeleteTemplateCategory(parentCategory, DataProviderService))
								allChecked = false;
							// A category counts as deletable only if all its child nodes pass as
							// well. The recursive check shows no message.
							allChecked = allChecked && CheckDeleteTemplatesAndCategories(category.Nodes, false);
							break;
					}
					if (!allChecked)
						break;

					// Only templates record their parent, because categories are always checked
					// again. For example, three templates in one category lead to one
					// CanDeleteTemplate call.
					if (i is FormatTemplate)
						parentsChecked.Add(parentCategoryId);
				}
			}

			if (showErrorMessage && !allChecked)
			{
				DialogDispatcher.ShowErrorMessage("You don't have sufficient permissions to delete the selected templates and/or template categories.", "Permissions");
			}
			return allChecked;
		}

		private bool CheckRemoveTemplateRegion(FormatTemplate template)
		{
			return OpChecker.CheckRemoveTemplateRegion(template, DataProviderService);
		}

		/// <summary>
		/// Returns true at once when nothing references the content. Otherwise it builds a message
		/// that lists the references. It returns false after an error message, or returns the
		/// user's answer to the prompt.
		/// </summary>
		private bool CheckTemplateReferences(Content c, IList<ILevel> nodesUsingContent)
		{
			string contentTypeName = "template";
			string contentTypeNameUpper = "Template";
			string messageOpenCo = "players, channels, and/or playlists";
			string messageInstructionContent = "Any changes made to the template will affect all of the above channels, playlists, and players.";

			bool result = !nodesUsingContent.Any();
			if (!result)
			{
				// Only the first reference decides the company case. When it is a Company, the
				// change is blocked and the user is told to remove the scheduled occurrences
				// first.
				bool openedCompany = nodesUsingContent[0] is Company;
				var message = new StringBuilder(openedCompany
					? string.Format("The following unopened companies use {0} '{1}':", contentTypeName, c.Name)
					: $"The following {messageOpenCo} use {contentTypeName} '{c.Name}':");
				message.AppendLine();
				message.Append(DialogHelper.LevelListMessage(nodesUsingContent));
				message.AppendLine();
				message.AppendLine();

				bool performChange = !openedCompany;
				if (openedCompany)
				{
					message.AppendFormat("To modify the {0}, first remove scheduled occurrences of it in these companies.", contentTypeName);
				}
				else
				{
					var schedTemplates = DataProviderService.FindScheduledOccurrences(c);
					// Every scheduled occurrence must pass CanScheduleContent; a single failure
					// blocks the change.
					bool canModifySchedTemplate = !schedTemplates.Any(schedTemplate => !OpChecker.CanScheduleContent(schedTemplate, DataProviderService));
					if (!canModifySchedTemplate)
					{
						message.Append("You don't have sufficient permissions to change the existing scheduled occurrences of the template.");
						performChange = false;
					}
				}

				if (performChange)
				{
					message.AppendFormat(messageInstructionContent);
					message.AppendLine();
					message.AppendLine();
					message.AppendFormat("Are you sure you want to modify the source {0}?", contentTypeName);
				}
				if (performChange)
				{
					result = DialogDispatcher.ShowPromptMessage(message.ToString(), string.Format("{0} In Use", contentTypeNameUpper));
				}
				else
				{
					DialogDispatcher.ShowErrorMessage(message.ToString(), string.Format("{0} In Use", contentTypeNameUpper));
					result = false;
				}
			}
			return result;
		}

		public void UpdateTemplate(FormatTemplate template)
		{
			MarkTemplateEditedAndUpdateViews(template);
		}

		/// <summary>
		/// Saves the template and refreshes its existing row instead of reloading the grid, then
		/// tells the mediator the id. When the template has no row, only the save and the
		/// notification happen.
		/// </summary>
		private void MarkTemplateEditedAndUpdateViews(FormatTemplate template)
		{
			Guid id = template.UniqueId;
			DataProviderService.UpdateTemplate(template);
			//update the tree, so the info doesn't need to be reloaded
			if (ItemMap.TryGetValue(id, out ITreeGridNode node))
			{
				if (node != null)
				{
					FillTemplateNode(template, node);
				}
			}
			Mediator.HandleUpdatedTemplate(id);
		}

		/// <summary>
		/// TreeUtil fills the category's own cells. Child templates come before subcategories, and
		/// the method returns the number of templates added beneath the category.
		/// </summary>
		private int FillTemplateCategoryNode(FormatTemplateCategory templateCategory, ITreeGridNode node, ISet<Guid> expandedIds)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			if (templateCategory == null)
			{
				throw new ArgumentNullException(nameof(templateCategory));
			}
			int childrenAmount = 0;
			// Expand the node if it was expanded before.
			bool expanded = node.Expanded;
			
			TreeUtil.FillCategoryNode(templateCategory, node, _grid, _gridColumnMap);

			//content category children are added here instead of AddContentRows? for additional permissions check
		    foreach (FormatTemplate template in templateCategory.Templates)
			{
				if (NewNodeFromTemplate(template, node.Items, expandedIds))
				{
					childrenAmount++;
				}
			}

			foreach (FormatTemplateCategory subcategory in templateCategory.Categories)
			{
				childrenAmount += NewNodeFromTemplateCategory(subcategory, node.Items, expandedIds);
			}

		    if (expanded)
		    {
		        node.ExpandAll();
		    }
			return childrenAmount;
		}

		/// <summary>
		/// The same icon index is used for both the normal and the selected image.
		/// </summary>
		private ITreeGridNode NewNodeFromTemplateRegion(FormatTemplateRegion region, int regionImageIndex)
		{
			var node = TreeGridNodeFactory.Create();
			node.ImageIndex = regionImageIndex;
			node.SelectedImageIndex = regionImageIndex;

			FillTemplateRegionNode(node, region);
			return node;
		}

		/// <summary>
		/// Values go by position: the name, two blank cells, the background URL (empty when null),
		/// the width and the height.
		/// </summary>
		private static void FillTemplateRegionNode(ITreeGridNode node, FormatTemplateRegion region)
		{
			var value = new List<object>
			{
				region.Name,
				string.Empty,
				string.Empty,
				region.BackgroundUrl?.ToString() ?? string.Empty,
				region.Width,
				region.Height
			};
			node.Value = value.ToArray();
		}
	
		// Refactored to have a method with all shared stuff and, in case of templates,
		// a variation with stuff specific to templates
		private IEnumerable<Guid> ImportTemplateFromFileDialog(IDataProviderHelper dataHelper, Func<ICollection<Conflict>, bool> handleConflicts,
			ref string defaultMediaFolder, ref Guid category)
		{
			// if path is null or empty, show file chooser
			List<Guid> itemsAddedIds = new List<Guid>();
			// Both import entry points do nothing and return an empty list while StorageHasUpdates
			// is true. Cancelling the file dialog also returns an empty list.
			if (!StorageHasUpdates(dataHelper))
			{
				string path;
				if (DialogDispatcher.ShowOpenFileDialog(FormatTemplateLibrary.DefaultExtension, FormatTemplateLibrary.FileDialogFilter, "Import Template Library", out path))
				{
					itemsAddedIds.AddRange(ImportTemplateImpl(path, dataHelper, handleConflicts, ref defaultMediaFolder, ref category));
				}
			}
			return itemsAddedIds;
		}

		private IEnumerable<Guid> ImportTemplateFromFile(string path, IDataProviderHelper dataHelper, Func<ICollection<Conflict>, bool> handleConflicts,
			ref string defaultMediaFolder, ref Guid category)
		{
			List<Guid> itemsAddedIds = new List<Guid>();
			if (!StorageHasUpdates(dataHelper))
			{
				itemsAddedIds.AddRange(ImportTemplateImpl(path, dataHelper, handleConflicts, ref defaultMediaFolder, ref category));
			}
			return itemsAddedIds;
		}

		/// <summary>
		/// The library stays open only while the selection dialog runs, and the using block
		/// disposes it even if an exception escapes. The log line is written only when at least one
		/// template was imported.
		/// </summary>
		private IEnumerable<Guid> ImportTemplateImpl(string path, IDataProviderHelper dataHelper, Func<ICollection<Conflict>, bool> handleConflicts,
			ref string defaultMediaFolder, ref Guid category)
		{
			var itemsAddedIds = new List<Guid>();
			using (var library = new FormatTemplateLibrary(path))
			{
				itemsAddedIds.AddRange(ShowTemplateSelectionDialog(library, dataHelper, handleConflicts, ref defaultMediaFolder, ref category));
			}

			if (itemsAddedIds.Any())
			{
				Logging.Logger.InfoFormat("Completed template library import from path '{0}'", path);
			}
			return itemsAddedIds;
		}

		/// <summary>
		/// Steps: reject an empty or unreadable library, let the user pick templates and a target
		/// category, ask for a media folder when files must be stored, resolve name conflicts
		/// through handleConflicts, and extract. Cancelling at any prompt returns an empty list.
		/// </summary>
		private IEnumerable<Guid> ShowTemplateSelectionDialog(FormatTemplateLibrary ftl, IDataProviderHelper dataHelper, Func<ICollection<Conflict>, bool> handleConflicts,
			ref string defaultMediaFolder, ref Guid category)
		{
			var itemsAddedIds = new List<Guid>();
			ICollection<FormatTemplate> templates = ftl.FormatTemplates;
			if (templates == null || !templates.Any())
			{
				DialogDispatcher.ShowWarningMessage("The selected library is empty or corrupt.", "Import Failed");
			}
			else if (DialogDispatcher.ShowTemplateImportDialog(ftl.FormatTemplates, dataHelper, category, out IEnumerable<FormatTemplate> selectedItems, out FormatTemplateCategory formatTemplateCategory))
			{
				// The chosen category is returned to the caller through the ref parameter, with
				// Guid.Empty when no category was chosen.
				category = formatTemplateCategory == null ? Guid.Empty : category = formatTemplateCategory.UniqueId;

				//check if we need files being copied to a folder and ask for it if needed
				bool hasFiles = ZALVATRO.ContentManagerShared.Export.ContentLibrary.NeedFileStorage(selectedItems, dataHelper);
				string newFilesPath = hasFiles ? defaultMediaFolder : null; //will disable media conflreplacement checks otherwise
				if (hasFiles)
				{
					string description = "Select folder in which to place associated resource files.";
					if (DialogDispatcher.ShowFolderBrowserDialog(description, true, newFilesPath, out string path))
					{
						newFilesPath = path;
						defaultMediaFolder = path; //also update in the caller
					}
					else
					{
						//cancelled out...
						return itemsAddedIds;
					}	
				}

				//detect conflicts:
				ICollection<FormatTemplate> extractItems = ZALVATRO.ContentManagerShared.Export.ContentLibrary.DetermineItemsToExtract(selectedItems, dataHelper.FindTemplateByName, handleConflicts, out bool cancelled);
				if (cancelled)
				{
					// Abort the import no more to do. Return an empty collection back to the caller.
					return itemsAddedIds;
				}

				//proceed with the extraction
				try
				{
					foreach (FormatTemplate itemToReplace in extractItems)
					{
						// Before each extraction, the target parent is looked up again from the
						// chosen category id.
						itemToReplace.Parent = dataHelper.FindTemplateCategory(category);
						var xfer = ftl.ExtractFormatTemplate(itemToReplace, newFilesPath, dataHelper);
						// Item1 of the extraction result is the stored template, and its id is
						// reported as added.
						itemsAddedIds.Add(xfer.Item1.UniqueId);
					}
				}
				catch (Exception ex)
				{
					Logging.Logger.Error("Unexpected exception while importing templates.", ex);
					DialogDispatcher.ShowErrorMessage($"There was an error importing the templates: {ex.Message}", "Error");
				}
			}
			return itemsAddedIds;
		}
	}
}
