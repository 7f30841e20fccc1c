<?xml version="1.0" encoding="utf-8"?>
<!-- The service's phase/task hierarchy (PhaseTaskLists/PhaseTaskList with Phases/Phase and
     Tasks/Task) to a PhaseTaskListData. Each phase carries its list's id and name; each task its
     list's name and the code and description of the phase its PhaseId names. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <PhaseTaskListData>
      <PhaseTaskList>
        <xsl:for-each select="/*/PhaseTaskList">
          <xsl:variable name="list" select="."/>
          <PhaseTaskData>
            <ID><xsl:value-of select="Id"/></ID>
            <Name><xsl:value-of select="Name"/></Name>
            <IsActive><xsl:value-of select="IsActive"/></IsActive>
            <Phases>
              <xsl:for-each select="Phases/Phase">
                <PhaseData>
                  <ID><xsl:value-of select="Id"/></ID>
                  <Code><xsl:value-of select="Code"/></Code>
                  <Description><xsl:value-of select="Description"/></Description>
                  <PhaseTaskListId><xsl:value-of select="$list/Id"/></PhaseTaskListId>
                  <PhaseTaskListName><xsl:value-of select="$list/Name"/></PhaseTaskListName>
                </PhaseData>
              </xsl:for-each>
            </Phases>
            <Tasks>
              <xsl:for-each select="Tasks/Task">
                <xsl:variable name="phase" select="$list/Phases/Phase[Id = current()/PhaseId]"/>
                <TaskData>
                  <ID><xsl:value-of select="Id"/></ID>
                  <Code><xsl:value-of select="Code"/></Code>
                  <Description><xsl:value-of select="Description"/></Description>
                  <PhaseCode><xsl:value-of select="$phase/Code"/></PhaseCode>
                  <PhaseId><xsl:value-of select="PhaseId"/></PhaseId>
                  <PhaseDescription><xsl:value-of select="$phase/Description"/></PhaseDescription>
                  <PhaseTaskListName><xsl:value-of select="$list/Name"/></PhaseTaskListName>
                </TaskData>
              </xsl:for-each>
            </Tasks>
          </PhaseTaskData>
        </xsl:for-each>
      </PhaseTaskList>
    </PhaseTaskListData>
  </xsl:template>
</xsl:stylesheet>
