#!/usr/bin/env python3
"""An imposition job end to end, asked of the web service as the client asks it: a job, two PDFs
it makes (four pages each) and a template in the job's folder, an imposition node whose
parameters name the template, the PDFs added to its input, the commit, the process's state until
it ends, the node's output. Prints where the imposed PDF is. Starts the database and the web
service (with the workflow server's stand-in) when they do not run, and leaves them running
(scripts/start-web.sh stop, kill $(cat run/sqlserver.pid))."""
import glob
import os
import subprocess
import sys
import time
import urllib.request

root = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
os.chdir(root)


def running(pidfile):
    try:
        os.kill(int(open(pidfile).read()), 0)
        return True
    except (OSError, ValueError):
        return False


if not running("run/sqlserver.pid"):
    subprocess.run(["scripts/start-sqlserver.sh"], check=True)
url = subprocess.run(["scripts/start-web.sh"], check=True, capture_output=True, text=True).stdout.split()[-1]


def ask(page, body=None):
    data = None if body is None else body.encode("utf-8")
    with urllib.request.urlopen(url + page, data) as r:
        answer = r.read().decode("utf-8").replace("\r\n", "\n")
    if "-1" in answer.split("\n")[:2]:  # the pages answer an error as "-1" and the message (some after a first "0")
        sys.exit(page + ": " + answer)
    return answer


def win(path):
    """The path as the client names it (the server's paths are Windows paths under MONO_IOMAP)."""
    return os.path.abspath(path).replace("/", "\\")


def pdf(path, label, pages):
    """A PDF of pages 190 x 300, each with its label and number."""
    objs = ["<< /Type /Catalog /Pages 2 0 R >>", None, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"]
    kids = []
    for i in range(pages):
        text = "0.8 0.9 1 rg 10 10 170 280 re f 0 g BT /F1 48 Tf 40 130 Td (%s%d) Tj ET" % (label, i + 1)
        objs.append("<< /Length %d >>\nstream\n%s\nendstream" % (len(text), text))
        objs.append("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 190 300] /Resources << /Font << /F1 3 0 R >> >> /Contents %d 0 R >>" % len(objs))
        kids.append("%d 0 R" % len(objs))
    objs[1] = "<< /Type /Pages /Kids [%s] /Count %d >>" % (" ".join(kids), pages)
    out = b"%PDF-1.4\n"
    offsets = []
    for n, o in enumerate(objs, 1):
        offsets.append(len(out))
        out += ("%d 0 obj\n%s\nendobj\n" % (n, o)).encode("latin-1")
    xref = len(out)
    out += ("xref\n0 %d\n0000000000 65535 f \n" % (len(objs) + 1)).encode("latin-1")
    out += "".join("%010d 00000 n \n" % o for o in offsets).encode("latin-1")
    out += ("trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n" % (len(objs) + 1, xref)).encode("latin-1")
    open(path, "wb").write(out)


def fixed(name, v):
    return '<%s><FixedValue CalcValue="%s" Value="%s"/></%s>' % (name, v, v, name)


def page(x, front, back):
    content = lambda face, slot: ('<%s PageNo="%d" ElementAnchorPoint="BOTTOM_LEFT" Rotation="R0">%s%s</%s>'
                                  % (face, slot, fixed("XOffset", "0"), fixed("YOffset", "0"), face))
    return ("<Page>" + fixed("Width", "200") + fixed("Height", "300") + fixed("XOffset", x) + fixed("YOffset", "10")
            + "".join(fixed(b + "Bleed", "3") for b in ("Left", "Top", "Right", "Bottom"))
            + content("FrontPageContent", front) + content("BackPageContent", back) + "</Page>")


# A template: one sheetwise sheet 600 x 400, two pages a side (slots 1/4 and 2/3), a crop mark and a
# register mark.
TEMPLATE = ('<Template><Sheets><Sheet Name="S1" WorkStyle="SHEETWISE"><RootElement><Paper><Stock Width="600" Height="400"/>'
            + fixed("XOffset", "0") + fixed("YOffset", "0") + "<ChildElements>"
            + '<Impose Rotation="R0" ElementAnchorPoint="BOTTOM_LEFT" ParentAnchorPoint="BOTTOM_LEFT">'
            + '<ImposeCreationParams MarginL="200" MarginT="300"/>' + fixed("XOffset", "90") + fixed("YOffset", "40") + "<GroupElements>"
            + '<RowGutter TopMargin="0" BottomMargin="10" XOffset="0" YOffset="0"/><RowGutter TopMargin="10" BottomMargin="0" XOffset="0" YOffset="310"/>'
            + '<ColumnGutter LeftMargin="0" RightMargin="10" XOffset="0" YOffset="0"/><ColumnGutter LeftMargin="5" RightMargin="5" XOffset="210" YOffset="0"/>'
            + '<ColumnGutter LeftMargin="10" RightMargin="0" XOffset="420" YOffset="0"/>'
            + page("10", 1, 4).replace("<Page>", '<Page><CropMark XOffset="-20" YOffset="-20" Visible="true" MarkLength="10" AmendValue="0" AmenReference="0"/>')
            + page("220", 2, 3) + "</GroupElements><ChildElements>"
            + '<RegMark XOffset="205" YOffset="-30" pnMarkColorBlack="true" pnRectWidth="20" pnRectHeight="6"/>'
            + "</ChildElements></Impose></ChildElements></Paper></RootElement></Sheet></Sheets></Template>")

name = "impose%d" % time.time()
job = int(ask("job.aspx?act=create", "[JobInfo]\nJobName=%s\nCreator=example\nUserID=1\nPlanFinishTime=2026-01-01\n" % name)
          .split("JobID=")[1].split("\n")[0])
folder = "run/server/jobs/%08X" % job
os.makedirs(folder + "/imposetpl", exist_ok=True)
pdf(folder + "/a.pdf", "A", 4)
pdf(folder + "/b.pdf", "B", 4)
open(folder + "/imposetpl/book.tpl", "w").write(TEMPLATE)
print("job %d (%s) in %s" % (job, name, folder))

# The imposition JTP that the workflow server registered (type 69), a node of it in the job.
jtps = ask("JTPProerty.aspx?act=listjtp").split("\n")
jtp = next(jtps[i - 2][len("JtpID="):] for i, l in enumerate(jtps) if l == "JtpType=69")
node = [l for l in ask("JT.aspx?act=add&jobID=%d&jtpID=%s" % (job, jtp)).split("\n") if l.strip()][-1]
print("imposition node", node)
ask("jtpparam.aspx?act=save&jobID=%d&nodeID=%s" % (job, node),
    '<JDF Type="Product"><ResourcePool><FZ_AutoImpositionParams FZ_MergePdf="true" FZ_WriteJdf="true"><FZ_TemplateList>'
    '<FileSpec FileName="%s"/></FZ_TemplateList></FZ_AutoImpositionParams></ResourcePool>'
    '<JDF ID="JTP" Type="FZ_AutoImposition"><ResourceLinkPool/></JDF></JDF>\n' % win(folder + "/imposetpl/book.tpl"))

added = ask("local.aspx?act=addSrcFile&jobID=%d&nodeID=%s" % (job, node), win(folder + "/a.pdf") + "\n" + win(folder + "/b.pdf") + "\n")
res = [l.split("|")[0] for l in added.split("\n") if "|" in l]
proc = ask("ProcessInfo.aspx?act=submit&jobID=%d&nodeID=%s&userID=1" % (job, node), "\n".join(res) + "\n").split("ProcID=")[1].split("\n")[0]
print("process", proc, "on the input", " ".join(res))
for i in range(240):
    finish, cancel, error = [l for l in ask("ProcessInfo.aspx?act=getprocessstate&jobID=%d&processID=%s&type=0" % (job, proc)).split("\n") if l.strip()][-3:]
    if finish != "0":
        break
    time.sleep(0.5)
print("process ended" + (" with an error" if error != "0" else ""))
print("node output:\n" + ask("local.aspx?act=output&jobID=%d&nodeID=%s" % (job, node)).strip())
for f in glob.glob(folder + "/*_Surface.pdf"):
    print("imposed PDF:", os.path.abspath(f))
