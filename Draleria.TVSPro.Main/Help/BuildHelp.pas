{ Builds TVSPro.chm from TVSPro.hhp with chmcmd's own FPC chm units; run in this folder:
    fpc -FE/tmp BuildHelp.pas && /tmp/BuildHelp
  chmcmd 3.2.2 (Debian's fp-utils) prefixes the pages that the [MAP] topic ids open with the
  project folder's absolute path, which the help viewer does not find in the file; this writes
  them as the project names them. }
program BuildHelp;

{$mode objfpc}{$H+}

uses
  Classes, chmwriter, chmfilewriter;

type
  THelpProject = class(TChmProject)
    procedure WriteChm(AOutStream: TStream); override;
  end;

procedure THelpProject.WriteChm(AOutStream: TStream);
var
  Writer: TChmWriter;
  i: Integer;
begin
  LoadSitemaps;
  Writer := TChmWriter.Create(AOutStream, False);
  Writer.OnGetFileData := @GetData;
  Writer.OnLastFile := @LastFileAdded;
  Writer.FilesToCompress.AddStrings(Files);
  Writer.DefaultPage := DefaultPage;
  Writer.Title := Title;
  Writer.TocName := TableOfContentsFileName;
  for i := 0 to Files.Count - 1 do
    if TChmContextNode(Files.Objects[i]).ContextNumber <> 0 then
      Writer.AddContext(TChmContextNode(Files.Objects[i]).ContextNumber, Files[i]);
  Writer.Execute;
  Writer.Free;
end;

var
  Project: THelpProject;
  OutStream: TFileStream;
begin
  Project := THelpProject.Create;
  Project.LoadFromhhp('TVSPro.hhp', False);
  OutStream := TFileStream.Create(Project.OutputFileName, fmCreate);
  Project.WriteChm(OutStream);
  OutStream.Free;
  Project.Free;
end.
