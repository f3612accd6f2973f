/*
 * Serves order data to grids: Index puts order views in the view bag, the batch endpoint applies
 * edits to the order repository and returns every record, and the paging endpoint returns one page
 * with the full total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MVCSampleBrowser.Models;
using Syncfusion.JavaScript;
using Syncfusion.JavaScript.DataSources;
using Syncfusion.Linq;
namespace support.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            this.ViewBag.dataSource2 = (new NorthwindDataContext()).OrdersViews.ToList();
            return View();
        }
        /// <summary>
        /// Edits apply in the order changed, deleted, added, and a null list is skipped; action and
        /// key are never read.
        /// </summary>
        public ActionResult GrdBatchUpdate(string action, List<EditableOrder> added, List<EditableOrder> changed, List<EditableOrder> deleted, int? key)
        {
            if (changed != null)
                OrderRepository.Update(changed);
            if (deleted != null)
                OrderRepository.Delete(deleted);
            if (added != null)
                OrderRepository.Add(added);
            IList<EditableOrder> re = OrderRepository.GetAllRecords();
            return Json(re, JsonRequestBehavior.AllowGet);
        }
        public ActionResult GrdEntlDataSource(Syncfusion.JavaScript.DataManager dm)
        {
            IEnumerable DataSource = OrderRepository.GetAllRecords().ToList();
            DataOperations operation = new DataOperations();
            DataResult result = new DataResult();
            // The total is counted before skip and take, so 50 records with Skip 10 and Take 5
            // give count 50 and five rows.
            result.count = DataSource.AsQueryable().Count();
            DataSource = operation.PerformSkip(DataSource, dm.Skip);
            DataSource = operation.PerformTake(DataSource, dm.Take);
            result.result = DataSource;
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The paging response carries the page rows in result and the unpaged total in count.
        /// </summary>
        public class DataResult
        {            
            public IEnumerable result { get; set; }
            public int count { get; set; }
        }
    }
}
